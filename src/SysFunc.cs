/*
 * Reads and writes values under HKEY_LOCAL_MACHINE and launches external programs. readreg and
 * writereg open one subkey, act on a single value and close it, and report a missing subkey as an
 * empty string or false. exectue_app builds paths under the application's startup folder and
 * passes each to proexe, which blocks until the child exits and returns any start error as text.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;

namespace zPublicLibrary
{
internal class SysFunc
{    
    static public string readreg(string subkey,string value)
    {
        string s= "";        
        RegistryKey hkml=Registry.LocalMachine;       
        RegistryKey software = hkml.OpenSubKey(subkey);
        if (software != null)
        {
            // A missing value also leaves s empty, so callers cannot tell it apart from a stored
            // empty string.
            if (software.GetValue(value) != null)
                s = software.GetValue(value).ToString();
            software.Close();
        }

        return s;
    }
    static public bool writereg(string subkey,string value, object value_set, RegistryValueKind kind)
    {
        bool s = false;
        RegistryKey hkml=Registry.LocalMachine;       
        // The key is opened writable, but a missing subkey is not created: the method returns
        // false instead.
        RegistryKey software = hkml.OpenSubKey(subkey,true);
        if (software != null)
        {
            software.SetValue(value,value_set,kind);
            software.Close();
            s = true;
        }

        return s;
    }
    static public string proexe(string s, string para,bool notshowwindow)
    {
        string ss= "";
        try
        {        
            Process p = new Process();
            p.StartInfo.FileName = s;
            p.StartInfo.Arguments = para;

            p.StartInfo.CreateNoWindow = notshowwindow;     //不显示窗口
            p.StartInfo.ErrorDialog = true;

            // CreateNoWindow only takes effect when UseShellExecute is false.
            p.StartInfo.UseShellExecute = false; 
            p.Start();
            p.WaitForExit();
            p.Close();
        }
        catch (Exception Ex)
        {
            // An empty return means the program ran, and any other value is the exception's
            // message.
            ss = Ex.Message;
        }
        return ss;
    } 
    public static void cmdexe(string str)
    {
        try
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Appending "&exit" makes cmd quit after the command, which lets ReadToEnd and
                // WaitForExit return.
                p.StandardInput.WriteLine(str + "&exit");
                p.StandardInput.AutoFlush = true;
                p.BeginErrorReadLine();
                // The output is read and discarded so the child cannot stall on a full pipe.
                p.StandardOutput.ReadToEnd();

                //等待程序执行完退出进程
                p.WaitForExit();
                p.Close();
            }
        }
        catch
        { }
    }

    public static string exectue_app(string path,string exefile,string para,bool notwindow)
    {
        string s = "";
        string sFilename;
        if (exefile == "")
        {
            string sExtension;            
            DirectoryInfo folder = new DirectoryInfo(Application.StartupPath + "\\" + path);
            FileInfo[] file = folder.GetFiles();
            // Each .EXE, .BAT or .CMD file runs in turn, and s keeps only the last result, so an
            // earlier error is lost.
            foreach (FileInfo fi in file)
            {
                sFilename = Application.StartupPath + "\\" + path + "\\" + fi.Name;
                sExtension = System.IO.Path.GetExtension(sFilename).ToUpper();
                if (sExtension == ".EXE" || sExtension == ".BAT" || sExtension == ".CMD")
                {
                    s = proexe(sFilename, para, notwindow);
                }
            }
        }
        else
        {
            sFilename = Application.StartupPath + "\\" + path + "\\" + exefile;
            s = proexe(sFilename, para, notwindow);
        }
        return s;
    }


}
}
