#pragma warning disable

using System;

/// <summary>Provides assembly metadata.</summary>
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.10.91.57434")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
static class ThisAssembly
{
    /// <summary>The assembly informational version.</summary>
    internal const string AssemblyInformationalVersion = "1.0.100+aae84d61a5";

    /// <summary>The assembly version.</summary>
    internal const string AssemblyVersion = "1.0.100.43752";

    /// <summary>The assembly file version.</summary>
    internal const string AssemblyFileVersion = "1.0.100.43752";

    /// <summary>The assembly configuration.</summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>The root namespace for this project, if any.</summary>
    internal const string RootNamespace = "Brarovo.Front.Api.NovitusCashRegisterPlugin";

    /// <summary>The Public release status.</summary>
    internal const bool IsPublicRelease = true;

    /// <summary>The Prerelease status.</summary>
    internal const bool IsPrerelease = false;

    /// <summary>The assembly title.</summary>
    internal const string AssemblyTitle = "Brarovo.Front.Api.NovitusCashRegisterPlugin";

    /// <summary>The assembly name.</summary>
    internal const string AssemblyName = "Brarovo.Front.Api.NovitusCashRegisterPlugin";

    /// <summary>
    /// The Git source control repo commit id that this compilation came from.
    /// Note: this value will NOT include a '-dirty' suffix if the repo was modified.
    /// </summary>
    internal const string GitCommitId = "aae84d61a522ec642df7b27d497160c571f7cce1";

    /// <summary>The git commit date (UTC) for the commit that this build came from.</summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639246249230000000L, System.DateTimeKind.Utc);

    /// <summary>The git commit author date (UTC) for the commit that this build came from.</summary>
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639246249230000000L, System.DateTimeKind.Utc);
}
