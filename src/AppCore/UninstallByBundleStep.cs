using System;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Writes the uninstall information of a bundle install: as UninstallInfoStep, with an
    /// uninstall string that carries --runbundle.
    /// </summary>
    internal class UninstallByBundleStep : UninstallInfoStep
    {
        public UninstallByBundleStep(params string[] args)
            : base(true, args)
        {
        }
    }
}
