/*
 * Appends each Unity log message as one ASCII line to a text file in the data folder, subscribing
 * on enable and unsubscribing on disable. The file name comes from the time of the most recent
 * enable, so each enable starts a new file unless two enables fall in the same second.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using TF;

public class FileLogger : MonoBehaviour
{
    DateTime dateValue = DateTime.Now;
    string logName
    {
        get
        {
            string dateString = dateValue.ToString("yyyyMMddhhmmss");
            return Application.dataPath + "/log" + dateString + ".txt";
        }
    }

    void OnEnable()
    {
        dateValue = System.DateTime.Now;

        Application.logMessageReceived += Application_logMessageReceived;
    }
    void OnDisable()
    {
        Application.logMessageReceived -= Application_logMessageReceived;
    }

    void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        // The whole file is read and rewritten for every message, so each write costs more as the
        // log grows.
        List<byte> bytes = new List<byte>();
        if (File.Exists(logName))
        {
            bytes.AddRange(File.ReadAllBytes(logName));
        }
        // Fields: time, frame number, engine time (0 with no engine), frame delta, fixed delta, log
        // type, message and stack trace; ASCII encoding turns non-ASCII characters into '?'.
        string text = System.DateTime.Now.ToString("hh:mm:ss") + " " + Time.frameCount.ToString("D6")+ " " + (TFEngine.Instance != null ? TFEngine.Instance.EngineTime : 0).ToString("D6") + " " + Time.deltaTime.ToString("G5") + " " + Time.fixedDeltaTime.ToString("G5") + " " + type.ToString() + ": " + condition + "; " + stackTrace + "\r\n";
        bytes.AddRange(System.Text.Encoding.ASCII.GetBytes(text));
        File.WriteAllBytes(logName, bytes.ToArray());
    }
}
