/*
 * Joins a message with each nested exception's message and source, then appends the stack trace of
 * the outermost exception only.
 */
using System;

namespace PrinoRa
{
	internal abstract class ExceptionAnalyzer
	{
		public static string MsgBuilder( string message, Exception e )
		{
			string msgRes = message;
			string stackTrace = string.Empty;
			while( e != null )
				{
					stackTrace = System.String.IsNullOrEmpty( stackTrace ) ? "\r\n" + e.StackTrace : stackTrace;
					msgRes = msgRes + " -> " + e.Message + " [from " + e.Source + "]";
					e = e.InnerException;
				}

			 return msgRes + stackTrace;
		}
	}
}
