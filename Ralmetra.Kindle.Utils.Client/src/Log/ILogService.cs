/*
 * Contract for log services: each level takes either an object, whose type name becomes the tag,
 * or a string tag.
 */
using System;

namespace Ralmetra.Kindle.Utils.Client.Log
{
	public interface ILogService
	{
		void SetUserId(string userId);
		void Debug(object target, string message);
		void Debug(string tag, string message);

		void Warning(object target, string message);
		void Warning(object target, string message, Exception exception);

		void Warning(string tag, string message);
		void Warning(string tag, string message, Exception exception);

		void Error(object target, string message, Exception exception);
		void Error(object target, string message);
		void Error(string tag, string message, Exception exception);

		void Trace(object target, string message);
		void Trace(string tag, string message);

		/// <summary>
		/// Report methods carry an exception plus context and, in BaseLogService, are logged at
		/// Error level.
		/// </summary>
		void Report(object target, Exception e, string key, string value);
		void Report(object target, Exception e, string additionalInfo);
	}
}
