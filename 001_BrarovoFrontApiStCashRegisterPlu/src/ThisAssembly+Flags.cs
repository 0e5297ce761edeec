using System.Runtime.CompilerServices;

/// <summary>
/// Provides quick access to constants specified during the build process.
/// </summary>
internal static partial class ThisAssembly
{
	/// <summary>
	/// Gets value of flag IsPublicRelease.
	/// </summary>
	internal const bool IsPublicRelease = true;
	/// <summary>
	/// Gets value of flag IsPrerelease.
	/// </summary>
	internal const bool IsPrerelease = false;
}
