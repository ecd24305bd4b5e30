/// <summary>
/// Hands both record pointers, target first, to Module1.a and does nothing else.
/// </summary>
[global::System.Runtime.CompilerServices.NativeCppClass]
internal struct NativeRecord
{
	[global::System.Runtime.CompilerServices.SpecialName]
	public unsafe static void CopyFrom(NativeRecord* target, NativeRecord* source)
	{
		global::Module1.a(target, source);
	}
}
