// Stand-in for SlimDX's COM plumbing (Result, ComObject, SlimDXException): a plain stand-in that
// wraps no COM object. Only the members the program calls.
using System;

namespace SlimDX
{
	/// <summary>The HRESULT of a call; the stand-in's calls all succeed.</summary>
	public struct Result
	{
		private readonly int code;

		public Result(int code)
		{
			this.code = code;
		}

		internal static Result Ok
		{
			get { return new Result(0); }
		}

		/// <summary>True for a negative HRESULT.</summary>
		public bool IsFailure
		{
			get { return code < 0; }
		}
	}

	/// <summary>Base of the device objects: holds whether it was disposed. No COM pointer stands behind it.</summary>
	public abstract class ComObject : IDisposable
	{
		public IntPtr ComPointer
		{
			get { return IntPtr.Zero; }
		}

		public bool Disposed { get; private set; }

		public void Dispose()
		{
			Disposed = true;
		}
	}

	public class SlimDXException : Exception
	{
		public SlimDXException(string message)
			: base(message)
		{
		}
	}
}
