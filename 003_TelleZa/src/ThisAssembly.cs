using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const bool IsPublicRelease = true;
    internal const bool IsPrerelease = false;
    internal const string AssemblyInformationalVersion = "1.8.58+444257935e";
    internal const string AssemblyVersion = "1.8.0.0";
    internal const string AssemblyFileVersion = "1.8.58.17474";
    internal const string AssemblyConfiguration = "Release";
    internal const string RootNamespace = "Brarovo.Front.Api.BrariTec";
    internal const string AssemblyName = "Brarovo.Front.Api.BrariTec";
    internal const string AssemblyTitle = "Brarovo.Front.Api.BrariTec";
    internal const string GitCommitId = "444257935eb81cd9941b6f470e7fbd42d71577e4";
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639147907090000000L, System.DateTimeKind.Utc);
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639147907090000000L, System.DateTimeKind.Utc);
}
