using System;

namespace com.quavanex.alsavel.codegen.Infra
{
  /// <summary>
  /// GUIDs of the package, its editor factory and its command set; Menus.vsct uses the same values.
  /// </summary>
  static class GuidList
  {
    public const string guidCodeGenPlatformPkgString = "423ADDF9-EB99-46EC-A28D-30BF0E607B61";
    public const string guidCodeGenPlatformEditorFactoryString = "bfa5b2a8-5a1d-4b9f-af47-d6d01fcd4b48";
    public const string guidCodeGenPlatformCmdSetString = "cd198912-3ee0-44a1-bef8-8bb069cd7471";

    public static readonly Guid guidCodeGenPlatformPkg = new Guid(guidCodeGenPlatformPkgString);
    public static readonly Guid guidCodeGenPlatformEditorFactory = new Guid(guidCodeGenPlatformEditorFactoryString);
    public static readonly Guid guidCodeGenPlatformCmdSet = new Guid(guidCodeGenPlatformCmdSetString);
  };
}
