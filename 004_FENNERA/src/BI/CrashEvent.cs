/*
 * Reports errors as analytics events. The constructor subscribes to Unity's log callback and to
 * the AppDomain unhandled-exception event. Each handler formats the type, message and stack trace
 * into one string, separated by " <br> ", and tracks it as "ta_app_crash" through BIManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FENNERA.BI
{
    internal class CrashEvent
    {
        internal CrashEvent()
        {
            Application.logMessageReceived += _LogHandler;
            AppDomain.CurrentDomain.UnhandledException += _UncaughtExceptionHandler;
        }

        private void _LogHandler(string logString, string stackTrace, LogType type)
        {
            // Warnings and ordinary logs are dropped; only Error, Assert and Exception entries are
            // reported.
            if (type != LogType.Error &&
                type != LogType.Assert &&
                type != LogType.Exception)
            {
                return;
            }

            string exception_type = type.ToString();
            string exception_message = logString;

            string exception_event_properties =
                "exception_type: " + exception_type + " <br> " +
                "exception_message: " + exception_message + " <br> " +
                "stack_trace: " + stackTrace + " <br> ";

            // Caps the payload at 1000 characters; from a 1500-character string only the first
            // 1000 are sent, so the end of a long stack trace is cut off.
            if (exception_event_properties.Length > 1000)
            {
                exception_event_properties = exception_event_properties.Substring(0, 1000);
            }


            string eventName = "ta_app_crash";
            Dictionary<string, object> properties = new Dictionary<string, object>
                {
                    {Constant.app_crashed_reason, exception_event_properties}
                };
            BIManager.Track(eventName, properties, false);
        }

        private void _UncaughtExceptionHandler(System.Object sender, UnhandledExceptionEventArgs args)
        {
            // Unhandled objects that are not Exception instances are ignored, and no event is sent
            // for them.
            if (args == null ||
                args.ExceptionObject == null ||
                !(args.ExceptionObject is Exception))
            {
                return;
            }

            Exception exception = (Exception)args.ExceptionObject;

            // Uses the exception's short class name, while the log path reports the LogType name.
            string exception_type = exception.GetType().Name;
            string exception_message = exception.Message;

            string exception_event_properties =
                "exception_type: " + exception_type + " <br> " +
                "exception_message: " + exception_message + " <br> " +
                "stack_trace: " + exception.StackTrace + " <br> ";

            // Same 1000-character cap as the log path.
            if (exception_event_properties.Length > 1000)
            {
                exception_event_properties = exception_event_properties.Substring(0, 1000);
            }

            string eventName = "ta_app_crash";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {Constant.app_crashed_reason, exception_event_properties}
            };
            BIManager.Track(eventName, properties, false);
        }
    }
}
