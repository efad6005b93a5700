/*
 * Collects device details on Android, sends them once to the server's client check, then removes
 * itself. CreateChecker makes a GameObject that persists across scene loads. Its Start sends
 * configured paths that exist, Bluetooth library presence, /proc/cpuinfo fields, and the Build
 * model and device. A check_result of "0" opens an error box whose every button quits; after the
 * reply the GameObject is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using System;
using System.Collections;
using System.IO;
using I2.Loc;

public class AndroidMonitorChecker : MonoBehaviour
{
    /// <summary>
    /// Fields from /proc/cpuinfo; only the first value seen for a key is kept.
    /// </summary>
    private Hashtable _allCpuDeviceInfo = new Hashtable();
    private List<string> _AllSpecialFile;


    /// <summary>
    /// DontDestroyOnLoad keeps the checker alive across scene loads until the reply arrives.
    /// </summary>
    public static AndroidMonitorChecker CreateChecker()
    {
        GameObject monitor = new GameObject("AndroidMonitorChecker");
        DontDestroyOnLoad(monitor);
        AndroidMonitorChecker checker = monitor.AddComponent<AndroidMonitorChecker>();
        return checker;
    }

    private void Start()
    {
        try
        {
            Logger.Log("check_client_request");
            RequestManager.inst.SendLoader("Player:checkClient", GetCheckReport(), (bool result, object data) =>
               {
                   Logger.Log("check_client_result");
                   // A destroyed Unity object compares as false, so a reply that arrives after the
                   // checker is gone is ignored.
                   if (!this)
                   {
                       Logger.Log("check_client_skipped");
                       return;
                   }
                   if (result)
                   {
                       Hashtable resultTable = data as Hashtable;

                       // Only a check_result of "0" opens the box; any other value or a non-table
                       // reply lets play continue.
                       if (resultTable!=null && resultTable["check_result"].ToString() == "0")
                       {                           
                           // The same quit action is passed for every button slot, so any way of
                           // closing the box quits.
                           System.Action callback = () =>
                               {
                                   Debug.Log("QUIT GAME");
                                   Application.Quit();
                               };

                           string title = ScriptLocalization.Get("account_abnormal_login_title");
                           string desc = ScriptLocalization.Get("account_abnormal_login_emulator_description");
                           string confirmBtn = ScriptLocalization.Get("id_uppercase_okay");

                           UIManager.inst.ShowNetErrorBox(title, desc, confirmBtn, string.Empty, NetErrorBlocker.ButtonState.OK_CENTER, callback, callback, callback);                          
                       }
                   }
                   if (this.gameObject)
                   {
                       Logger.Log("check_client_destory_gameobject");
                       Destroy(this.gameObject);
                   }
               }, true);
        }
        catch(Exception e)
        {
            Logger.Error(e.Message);
        }
    }

    /// <summary>
    /// A line like "cpu MHz : 1800" gives key "cpu MHz" and value "1800"; text after a second colon
    /// is dropped.
    /// </summary>
    private void CollectAllCpuInfo()
    {
        _allCpuDeviceInfo.Clear();        
        try
        {
            string cpuinfo = "/proc/cpuinfo";

            // A missing file or a read error leaves the table empty instead of failing the report.
            if (File.Exists(cpuinfo))
            {
                string[] lines = File.ReadAllLines("/proc/cpuinfo");

                foreach (string line in lines)
                {
                    string[] info = line.Split(':');
                    if (info.Length >= 2)
                    {
                        string left = info[0].Trim();
                        string right = info[1].Trim();
                        if (!_allCpuDeviceInfo.ContainsKey(left))
                        {
                            _allCpuDeviceInfo.Add(left, right);
                        }
                    }
                }
            }            
        }
        catch(Exception e)
        {
            Debug.LogError(string.Format("GetCpuInfo Error: {0}", string.IsNullOrEmpty(e.Message) ? "unknow" : e.Message));
        }
    }

    /// <summary>
    /// Reads the static android.os.Build.MODEL field through a new AndroidJavaClass on each access.
    /// </summary>
    private string BuildModel
    {
        get
        {
            AndroidJavaClass buildClass = new AndroidJavaClass("android.os.Build");
            return buildClass.GetStatic<string>("MODEL");
        }
    }

    private string BuildDevice
    {
        get
        {
            AndroidJavaClass buildClass = new AndroidJavaClass("android.os.Build");
            return buildClass.GetStatic<string>("DEVICE");
        }
    }

    /// <summary>
    /// Paths come from the "file" config entry, split on '|' with empty pieces removed; built once,
    /// and empty if the entry is missing.
    /// </summary>
    private List<string> AllSpecialFile
    {
        get
        {
            if(_AllSpecialFile == null)
            {
                _AllSpecialFile = new List<string>();
                SimulatorForbiddenInfo info = ConfigManager.inst.DB_SimulatorForbidden.Get("file");
                if(info != null)
                {
                    string[] allPath = info.value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    _AllSpecialFile.AddRange(allPath);
                }
            }
            return _AllSpecialFile;
        }
    }

    private bool SupportBlueTooth()
    {
        return File.Exists("/system/lib/libbluetooth_jni.so");
    }

    /// <summary>
    /// Refreshes the CPU table on every call; a listed path is reported only if it exists as a file
    /// or directory.
    /// </summary>
    private Hashtable GetCheckReport()
    {
        CollectAllCpuInfo();
        Hashtable report = new Hashtable();
        ArrayList allFile = new ArrayList();
        foreach(string path in AllSpecialFile)
        {
            if(File.Exists(path) || Directory.Exists(path))
            {
                allFile.Add(path);
            }
        }

        report.Add("files", allFile);
        // Sent as 1 or 0.
        report.Add("bluetoothSupport", SupportBlueTooth() ? 1 : 0);
        report.Add("Cpu", _allCpuDeviceInfo);
        report.Add("android_os_build_model", BuildModel);
        report.Add("android_os_build_device", BuildDevice);

        return report;
    }
}
