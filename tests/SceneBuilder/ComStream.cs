/*
 * Wraps a byte array in a MemoryStream and answers COM Seek and Read calls from it, moving the
 * stream's own position, so each Read continues where the last Seek or Read left off.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Jalnetia.Tests.SceneBuilder
{
	/// <summary>
	/// A COM IStream over bytes, as an exporter hands one to CreateGeometryFromStream: only the
	/// seeks and reads that the builder makes.
	/// </summary>
	class ComStream : IStream
	{
		readonly MemoryStream stream;

		public ComStream(byte[] content)
		{
			stream = new MemoryStream(content);
		}

		public void Seek(long offset, int origin, IntPtr newPosition)
		{
			// COM seek origins 0, 1 and 2 (set, current, end) match SeekOrigin.Begin, Current and
			// End, so the int casts directly.
			long position = stream.Seek(offset, (SeekOrigin)origin);
			// A zero pointer means the caller does not want the new position back.
			if (newPosition != IntPtr.Zero)
				Marshal.WriteInt64(newPosition, position);
		}

		public void Read(byte[] buffer, int count, IntPtr amountRead)
		{
			// Fills the buffer from index 0; near the end of the content fewer than count bytes
			// are read, and zero once past it.
			Marshal.WriteInt32(amountRead, stream.Read(buffer, 0, count));
		}

		/// <summary>
		/// Each remaining member throws NotSupportedException, so any call besides Seek or Read
		/// ends in an exception.
		/// </summary>
		public void Write(byte[] buffer, int count, IntPtr written) { throw new NotSupportedException(); }
		public void SetSize(long size) { throw new NotSupportedException(); }
		public void CopyTo(IStream target, long count, IntPtr read, IntPtr written) { throw new NotSupportedException(); }
		public void Commit(int flags) { throw new NotSupportedException(); }
		public void Revert() { throw new NotSupportedException(); }
		public void LockRegion(long offset, long count, int type) { throw new NotSupportedException(); }
		public void UnlockRegion(long offset, long count, int type) { throw new NotSupportedException(); }
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG stat, int flags) { throw new NotSupportedException(); }
		public void Clone(out IStream clone) { throw new NotSupportedException(); }
	}
}
