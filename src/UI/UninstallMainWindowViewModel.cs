/*
 * Gathers what the uninstall window shows. The constructor reads the revert flags from the
 * local-machine registry, the partner and campaign ids from Partner.txt, and the version type from
 * uninstallInfo.txt in the options folder. Each reader catches any exception and writes a trace
 * line, so a missing or malformed source leaves the defaults (false or empty) in place. The
 * readers assign fields directly, so no PropertyChanged fires while the object is being built.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Web.Script.Serialization;
using ap.installer.UI;
using ap.installer.Utils;
using Microsoft.Win32;
using System.Collections.Generic;
namespace ap.installer.UI
{
     public class UninstallMainWindowViewModel : INotifyPropertyChanged
    {
         private string uninstallmessage;
         /// <summary>
         /// Both flags start false and stay false unless the registry holds a matching value.
         /// </summary>
         private bool hpbox = false;
         private bool sebox = false;
         private string partnerID = string.Empty;
         private string campaignId = string.Empty;
         private string versionType = string.Empty;
        
         public event PropertyChangedEventHandler PropertyChanged;

         public string UninstallMessage
         {
             get { return uninstallmessage; }
             set
             {
                 uninstallmessage = value;
                 NotifyPropertyChanged("UninstallMessage");
             }
         }
        
         public Boolean HpBox 
         {
             get { return hpbox; }
             set
             {
                 hpbox = value;
                 NotifyPropertyChanged("HpBox");
             }
         }

         public Boolean SeBox
         {
             get { return sebox;  }
             set {
                 sebox = value;
                 NotifyPropertyChanged("SeBox");
             }
         }
         
         /// <summary>
         /// PartnerID, CampaignId and VersionType don't notify, so they suit one-time reads after
         /// construction.
         /// </summary>
         public string PartnerID {
             get { return partnerID; }
             set { partnerID = value; }
         }
        
         public string CampaignId
         {
             get { return campaignId; }
             set { campaignId = value; }
         }

         public string VersionType
         {
             get { return versionType; }
             set { versionType = value; }
         }

         public UninstallMainWindowViewModel()
         {
             // The three reads are independent; a failure in one doesn't stop the others.
             ReadRevertOptions();
             ReadUninstallPageInfo();
             ReadCalmevikPrivacyVersion();
         }

         private void ReadRevertOptions()
         {
             try
             {
                    string regKey = @"SOFTWARE\Calmevik\Calmevik Privacy";
                    // A missing key makes OpenSubKey return null, which the following check turns
                    // into "leave both flags false".
                    using (RegistryKey calmevikKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKey))
                    {
                      if (calmevikKey != null)
                      {
                        // The value must be a DWORD for the int cast: 1 gives true and 0 gives
                        // false, while a string value throws, is caught, and skips RevertSE.
                        Object o = calmevikKey.GetValue("RevertHP");
                        if (o != null)
                            hpbox = Convert.ToBoolean((int)o);
                        Object s = calmevikKey.GetValue("RevertSE");
                        if  ( s != null )
                          sebox = Convert.ToBoolean((int)s);
                       }
                    }
             }
             catch (System.Exception e)
             {
                 Trace.WriteLine("Error while reading settings from registry " + e.Message);
             }
            
         }
         private void ReadUninstallPageInfo()
         {
             try
             {
                 string optionsFolder = InstallUtils.GetOptionsFolder();
                 string partnerFilePath = Path.Combine(optionsFolder, "Partner.txt");
                 if (File.Exists(partnerFilePath))
                 {
                     // The file is expected to hold a JSON object with string values, such as
                     // {"partner":"p","campaign":"c"}.
                     string content = File.ReadAllText(partnerFilePath);
                     JavaScriptSerializer ser = new JavaScriptSerializer();
                     Dictionary<string, string> dict = 
                         ser.Deserialize<Dictionary<string, string>>(content);
                     
                     // A missing "partner" key throws before either field is set, while a missing
                     // "campaign" key leaves partnerID set and campaignId empty.
                     partnerID = dict["partner"].ToString();
                     campaignId = dict["campaign"].ToString();
                 }
             }
             catch (System.Exception e)
             {
                 Trace.WriteLine("Error while reading partner info from partner.txt " + e.Message);
             }
         }

         protected void NotifyPropertyChanged(string property)
         {
             if (PropertyChanged != null)
                 PropertyChanged(this, new PropertyChangedEventArgs(property));
         }

         private void ReadCalmevikPrivacyVersion()
         {
             try
             {
                 string optionsFolder = InstallUtils.GetOptionsFolder();
                 string uninstallInfoFile = Path.Combine(optionsFolder, "uninstallInfo.txt");
                 if (File.Exists(uninstallInfoFile))
                 {
                     string content = File.ReadAllText(uninstallInfoFile);
                     JavaScriptSerializer ser = new JavaScriptSerializer();
                     Dictionary<string, string> dict =
                         ser.Deserialize<Dictionary<string, string>>(content);

                     // The file must contain a "version" key; if it doesn't, the exception is
                     // caught and versionType stays empty.
                     versionType = dict["version"].ToString();
                 }
             }
             catch (System.Exception e)
             {
                 Trace.WriteLine("Error while reading version info from uninstallInfo.txt " + e.Message);
             }
         }
    }
}
