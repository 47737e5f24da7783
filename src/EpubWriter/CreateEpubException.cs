/*
 * An ApplicationException subclass that adds only constructors taking a message and, optionally,
 * the causing exception.
 */
using System;

namespace EpubWriter {
	public class CreateEpubException :System.ApplicationException {
		public CreateEpubException(string message):base(message) { }
		public CreateEpubException(string message, System.Exception innerException):base(message, innerException) { }
	}
}
