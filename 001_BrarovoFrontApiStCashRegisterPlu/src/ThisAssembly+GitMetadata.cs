using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides quick access to constants specified during the build process.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
internal static partial class ThisAssembly
{
	/// <summary>
	/// Gets service commit date of the git commit that produced this build, if known.
	/// </summary>
	internal static readonly DateTime GitCommitDate = new DateTime(
639169676830000000L, DateTimeKind.Utc);
	/// <summary>
	/// Gets service commit date author of the git commit that produced this build, if known.
	/// </summary>
	internal static readonly DateTime GitCommitAuthorDate = new DateTime(
639169676830000000L, DateTimeKind.Utc);
	/// <summary>
	/// Gets service commit id of the git commit that produced this build, if known.
	/// </summary>
	internal const string GitCommitId = @"ff2794e9c79543d8f4898c36128cf3940f07b54c";
}
