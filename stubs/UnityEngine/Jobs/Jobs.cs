// Stand-in for Unity.Jobs: scheduling a job runs its Execute for every index at once, on the calling thread.
using Unity.Collections;

namespace Unity.Jobs
{
	public interface IJobParallelFor
	{
		void Execute(int index);
	}

	// A scheduled job has already run, so there is nothing to wait for.
	public struct JobHandle
	{
		public void Complete()
		{
		}

		public static JobHandle CombineDependencies(NativeArray<JobHandle> jobs)
		{
			return default(JobHandle);
		}
	}

	public static class IJobParallelForExtensions
	{
		// Dependencies have finished already (they ran when scheduled), so the job runs now.
		public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParallelFor
		{
			for (int i = 0; i < arrayLength; i++)
				jobData.Execute(i);
			return default(JobHandle);
		}
	}
}
