// Stand-in for Mono.Android's Java.Lang.Runtime: this process's runtime.
namespace Java.Lang
{
	public partial class Runtime : Object
	{
		static readonly Runtime Current = new Runtime();

		Runtime() { }

		public static Runtime GetRuntime() => Current;

		public int AvailableProcessors() => System.Environment.ProcessorCount;
		public long MaxMemory() => System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
		public long TotalMemory() => System.GC.GetTotalMemory(false);
	}
}
