/*
 * Carries a file-opening notification through a static event whose handlers can set Cancelled,
 * which the raiser reads after the call.
 */
using System;
using MinoTia.aFine.Utils;

namespace MinoTia.aFine.Utils
{
	public class BaseFileEventArgs : EventArgs
	{
		private string _fileName;
		private bool _cancelled = false;

		public bool Cancelled
		{
			set { _cancelled = value; }
			get { return _cancelled; }
		}
		public string FileName
		{ get { return _fileName; } }

		public BaseFileEventArgs(string fileName)
		{
			_fileName = fileName;
		}
	}


	public static class SharpDevelopEvents
	{
		public static event EventHandler<BaseFileEventArgs> FileOpening;
		
		public static void OnFileOpening(BaseFileEventArgs eventArgs)
		{
			// The sender is always null, since the event is static; handlers see only the event
			// arguments.
			if (FileOpening != null) FileOpening(null, eventArgs);
		}
	}
}
