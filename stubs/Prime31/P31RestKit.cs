// Stand-in for the namespace P31RestKit of Prime31's plugins: UserData.cs has `using P31RestKit;` but
// uses nothing from it.
namespace P31RestKit
{
	/// <summary>
	/// Holds the namespace so the using directive resolves; it has no members.
	/// </summary>
	internal static class P31RestKitNamespace
	{
	}
}
