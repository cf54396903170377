/*
 * Installer step that runs a program with a command line built from its own boolean and string
 * properties. The class derives from ExecuteCommandStep for its file name, arguments and launch
 * settings, but does not run itself: on first use it builds a second ExecuteCommandStep with the
 * switches appended and the same settings copied over. Init, Perform and Report all forward to
 * that inner step.
 */
using System;
using System.Linq;
using System.Text;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Marker attribute with no members; Executer picks which public properties become command-line
    /// switches by looking for it.
    /// </summary>
    class CommandLineParameterAttribute : Attribute
    {
    }

    class RunCalmevikPrivacy: ExecuteCommandStep, IInstallationStep
    {
        private ExecuteCommandStep _executer;

        #region Exe command line parameters
        [CommandLineParameter]
        public bool silent { get; set; }
        [CommandLineParameter]
        public bool install { get; set; }
        [CommandLineParameter]
        public bool preprod { get; set; }
        [CommandLineParameter]
        public bool update { get; set; }
        [CommandLineParameter]
        public bool afterupdate { get; set; }
        [CommandLineParameter]
        public bool afterinstall { get; set; }
        [CommandLineParameter]
        public string geo { get; set; }
        [CommandLineParameter]
        public bool featureassistant { get; set; }
        [CommandLineParameter]
        public bool chromesearch { get; set; }
        [CommandLineParameter]
        public bool searchenbl { get; set; }
        [CommandLineParameter]
        public bool uninstalltask { get; set; }

        #endregion

        internal RunCalmevikPrivacy(string fileName, params string[] args) : base(fileName, args)
        {
        }

        /// <summary>
        /// Builds the switch string by reflection over every public property carrying
        /// CommandLineParameter, in the order reflection returns them. geo becomes "--geo=value "
        /// when not null; each other property is cast to bool and becomes "--name " when true. For
        /// example, silent = true, install = true and geo = "us" give "--silent --install --geo=us
        /// ".
        /// </summary>
        private ExecuteCommandStep Executer
        {
            get
            {
                if (_executer == null)
                {
                    var sb = new StringBuilder();
                    var props = GetType().GetProperties().Where(prop => prop.GetCustomAttributes(typeof(CommandLineParameterAttribute), true).Any());
                    
                    foreach (var prop in props)
                    {
                        if(prop.Name == "geo")
                        {
                            try
                            {
                                string geo = (string)prop.GetValue(this, null);
                                if (geo != null)
                                    sb.AppendFormat("--{0}={1} ", prop.Name, geo);
                            }
                            catch
                            { }
                        }
                        else if ((bool)prop.GetValue(this, null))
                            sb.AppendFormat("--{0} ", prop.Name);
                    }

                    // The switches go in as one extra argument after the constructor's arguments,
                    // so { "a" } becomes { "a", "--silent --install " }.
                    string[] args = new string[_args.Length + 1];
                    Array.Copy(_args, args, _args.Length);
                    args[_args.Length] = sb.ToString();

                    // Built once and cached in _executer, so changes to properties or settings
                    // after the first Init, Perform or Report don't reach the command.
                    _executer = new ExecuteCommandStep(_fileName, args)
                                    {
                                        WaitForExit = WaitForExit,
                                        AsAdmin = AsAdmin,
                                        AsUser = AsUser,
                                        HideWindow = HideWindow,
                                        InitMessage = InitMessage,
                                        WorkingFolder = WorkingFolder,
                                        UserName = UserName
                                    };
                }
                return _executer;
            }
        }

        #region Implementation of IInstallationStep

        public string StepName { get { return "RunCalmevikPrivacy"; } }

        public void Report()
        {
            Executer.Report();
        }

        public void Perform()
        {
            Executer.Perform();
        }

        public void Init()
        {
            Executer.Init();
        }

        #endregion
    }
}
