/*
 * Logs memory use to syslog.csv under Application.persistentDataPath as semicolon-separated rows.
 * Start adds the AFPSCounter in background mode and writes a header plus a first sample. Update
 * appends a row once more than 60 seconds of Time.time have passed. Each row holds the local time
 * and the counter's last total and allocated memory values.
 */
using System;
using System.IO;
using CodeStage.AdvancedFPSCounter;
using UnityEngine;

public class SystemLogger : MonoBehaviour
{
    const float logInterval = 60f;
    string file;
    float lastTime;

    void Start()
    {
        AFPSCounter.AddToScene();
        AFPSCounter.Instance.OperationMode = OperationMode.Background;

        file = Application.persistentDataPath + "/syslog.csv";
        // File.CreateText replaces any log left by an earlier run, so each run starts a fresh
        // file.
        using (StreamWriter sw = File.CreateText(file))
        {
            sw.WriteLine("Time;Mem total;Mem allocated");
            WriteLine(sw);
        }

        lastTime = Time.time;
    }

    void Update()
    {
        if (Time.time - lastTime > logInterval)
        {
            using (StreamWriter sw = File.AppendText(file))
            {
                WriteLine(sw);
            }

            lastTime = Time.time;
        }
    }

    void WriteLine(StreamWriter sw)
    {
        sw.WriteLine(DateTime.Now + ";" + AFPSCounter.Instance.memoryCounter.LastTotalValue + ";" +
                     AFPSCounter.Instance.memoryCounter.LastAllocatedValue);
    }
}
