// Stand-in for the iOS Native plugin's common parts: SA.Common.Models (the Result and Error its
// calls answer with) and SA.Common.Pattern (Singleton<T>, one lazily made instance of T).
namespace SA.Common.Models
{
	public class Result
	{
		// A success.
		public Result()
		{
		}

		// A failure with the given error.
		public Result(Error error)
		{
			Error = error;
		}

		public Error Error { get; }

		public bool IsSucceeded
		{
			get { return Error == null; }
		}
	}

	public class Error
	{
		public Error(int code, string message)
		{
			Code = code;
			Message = message;
		}

		public int Code { get; }
		public string Message { get; }
	}
}

namespace SA.Common.Pattern
{
	public abstract class Singleton<T> where T : class, new()
	{
		private static T s_instance;

		public static T Instance
		{
			get
			{
				if (s_instance == null) { s_instance = new T(); }
				return s_instance;
			}
		}
	}
}
