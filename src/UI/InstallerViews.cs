/*
 * Hands out each installer page as a lazily created, cached instance, so repeated requests return
 * the same control with its state. Each page is built on first access and kept in a static field
 * for the life of the process. The cancel page is chosen on every access by checking the
 * connection, with the internet error page returned when it is down.
 */
using ap.installer.Utils;
using System.Windows.Controls;

namespace ap.installer.UI
{
    public static class InstallerViews
    {
        private static InstallationSuccessView installationsuccessview;
        private static InstallationCancelView installationcancelview;
        private static InstallationProgressView installationprogressview;
        private static CustomErrorView custominstallerrorview;
        private static CustomErrorView custominterneterrorview;
        private static ErrorView customuninstallerrorview;
        private static CustomErrorView customupdateerrorview;
        private static UninstallSuccessView uninstallsuccessview;
        private static MultipleInstanceError multipleinstanceerror;
        /// <summary>
        /// partner and campaign are used only on the first call. Later calls return the cached view
        /// built from the first values, whatever is passed.
        /// </summary>
        public static UserControl UninstallationSuccessView(string partner, string campaign)
        {
            if (uninstallsuccessview==null) uninstallsuccessview = new UninstallSuccessView(partner, campaign);
            return uninstallsuccessview;
        }

        public static UserControl InstallationSuccessView
        {
            get
            {
                if (installationsuccessview == null) installationsuccessview = new InstallationSuccessView();
                return installationsuccessview;
            }
        }

        /// <summary>
        /// The connection is checked on each access, so this property can return the cancel page
        /// once and the internet error page later. Each of the two is cached separately.
        /// </summary>
        public static UserControl InstallationCancelView
        {
            get
            {   if (InstallUtils.IsConnectionUp() == true)
                {
                    if (installationcancelview == null) installationcancelview = new InstallationCancelView();
                    return installationcancelview;
                }
                else 
                {
                    if (custominterneterrorview == null) custominterneterrorview = new CustomErrorView(ErrorType.InternetError);
                    return custominterneterrorview;
                }
            }
        }

        public static UserControl CustomInstallErrorView
        {
            get
            {
                if (custominstallerrorview == null) custominstallerrorview = new CustomErrorView(ErrorType.InstallError);
                    return custominstallerrorview;
            }
        }

        public static UserControl CustomUninstallErrorView
        {
            get
            {
                // Unlike the other error pages, the uninstall error page is built as ErrorView
                // rather than CustomErrorView.
                if (customuninstallerrorview == null) customuninstallerrorview = new ErrorView(ErrorType.UninstallError);
                return customuninstallerrorview;
            }
        }
        
        public static UserControl CustomUpdateErrorView
        {
            get
            {
                if (customupdateerrorview == null) customupdateerrorview = new CustomErrorView(ErrorType.UpdateError);
                return customupdateerrorview;
            }
        }

        public static UserControl MultipleInstanceError
        {
            get
            {
                if (multipleinstanceerror == null) multipleinstanceerror = new MultipleInstanceError();
                return multipleinstanceerror;
            }
        }
        /// <summary>
        /// A method rather than a property, but cached the same way, so every call returns the same
        /// progress view.
        /// </summary>
        public static UserControl InstallProgressView()
        {
            if (installationprogressview == null) installationprogressview = new InstallationProgressView();

            return installationprogressview;
        }
    }
}
