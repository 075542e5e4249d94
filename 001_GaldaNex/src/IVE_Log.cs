/*
 * Keeps a plain-text log for the current run: the first instance empties the file and subscribes
 * to Unity's log callback, Log appends timestamped lines, and errors or exceptions append their
 * first message and stack line and then open a message box, once per distinct stack trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IVE_Log : MonoBehaviour
{
	private readonly string ApplicationLog = "ApplicationLog.txt";
	private readonly List<string> Logs = new List<string>();
	public static IVE_Log Instance { get; private set; }

	protected void Awake()
	{
		if (Instance != null
		    && Instance != this)
		{
			// A second instance removes only this component and returns, so it neither
			// truncates the log file nor subscribes to the log callback.
			Destroy(this);
			return;
		}
		else
		{
			Instance = this;
		}

		// Truncating here means the file only ever holds this run's entries.
		File.WriteAllText(ApplicationLog, string.Empty);
		Application.logMessageReceived += Application_logMessageReceived;
	}

	private void OnDestroy()
	{
		Application.logMessageReceived -= Application_logMessageReceived;
	}

	public void Log(string message)
	{
		if (string.IsNullOrEmpty(message))
		{
			return;
		}

		var output = $"{DateTime.Now:HH:mm:ss.ff} - {message}{Environment.NewLine}";
		File.AppendAllText(ApplicationLog, output);
	}

	private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
	{
		if (type != LogType.Exception
		    && type != LogType.Error)
		{
			return;
		}

		// Repeated reports with an identical stack trace are skipped, so a looping failure neither
		// floods the file nor reopens dialogs.
		if (Logs.Contains(stackTrace))
		{
			return;
		}

		// Only the first line of message and trace is written; the dialog gets the full text.
		var output = $"{DateTime.Now:HH:mm:ss.ff} - {condition.Split(Environment.NewLine)[0]}{Environment.NewLine}";
		output += stackTrace.Split(Environment.NewLine)[0] + Environment.NewLine;
		File.AppendAllText(ApplicationLog, output);

		Logs.Add(stackTrace);
		var error = $"{type}{Environment.NewLine}{condition}{Environment.NewLine}{stackTrace}";
		if (type == LogType.Error)
		{
			WindowsMessageBox.Error(error, "Errore");
			return;
		}

		WindowsMessageBox.Show(error, "Informazione", WindowsMessageBox.Type.IconInformation);
	}
}
