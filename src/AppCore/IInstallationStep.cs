namespace ap.installer.AppCore
{
    /// <summary>
    /// One unit of a procedure. StepExecuter calls Init, Perform and Report in that order; Init and
    /// Report only tell about the step, Perform does its work and throws an InstallationException
    /// when it fails.
    /// </summary>
    internal interface IInstallationStep
    {
        string StepName { get; }

        void Init();

        void Perform();

        void Report();
    }
}
