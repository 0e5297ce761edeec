using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides quick access to constants specified during the build process.
/// </summary>
internal static partial class ThisAssembly
{
	/// <summary>
	/// Gets configuration key (typically one of 'Debug' or 'Release') with which this assembly was built.
	/// </summary>
	internal const string AssemblyConfiguration = "Release";
	/// <summary>
	/// Gets assembly file version.
	/// </summary>
	internal const string AssemblyFileVersion = "1.0.82.65319";
	/// <summary>
	/// Gets assembly informational version.
	/// </summary>
	internal const string AssemblyInformationalVersion = "1.0.82+ff2794e9c7";
	/// <summary>
	/// Gets assembly name.
	/// </summary>
	internal const string AssemblyName = "Brarovo.Front.Api.StCashRegisterPlugin";
	/// <summary>
	/// Gets assembly title.
	/// </summary>
	internal const string AssemblyTitle = "Brarovo.Front.Api.StCashRegisterPlugin";
	/// <summary>
	/// Gets assembly version.
	/// </summary>
	internal const string AssemblyVersion = "1.0.0.0";
	/// <summary>
	/// Gets root namespace.
	/// </summary>
	internal const string RootNamespace = "Brarovo.Front.Api.StCashRegisterPlugin";
}
