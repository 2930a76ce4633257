#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using Seagull.Framework.Utility;

#endregion

namespace Seagull.Framework.OS
{
    public class ProcessWrapper : IProcessWrapperStatus, INotifyPropertyChanged
    {
        private ProcessStartInfo _startInfo;
        private bool _isStarted;
        private bool _isElevated;

        /// <summary>
        /// Wraps a Process in order to provide events regarding it's state and restart option when it exits
        /// </summary>
        /// <param name="fileName">The Application to start</param>
        /// <param name="arguments">The command line Arguments for this process</param>
        /// <param name="isElevated">Should the process run with administrative rights?</param>
        /// <param name="autoRestart">Should the process be restarted if it Exits?</param>
        /// <param name="jobWrapper">If passed in it will add the process to a jobObject</param>
        public ProcessWrapper(string fileName, string arguments = "", bool isElevated = false, bool autoRestart = false, JobObject jobWrapper = null)
        {
            FileName = fileName;
            Arguments = arguments;
            IsElevated = isElevated;
            AutoRestart = autoRestart;
            JobWrapper = jobWrapper;
        }

        #region Private methods

        private void OnProcessExited(object sender, EventArgs e)
        {
            //Close current process so we can relaunch with the same object
            Process.Close();
            IsStarted = false;
            var shouldAutoRestart = AutoRestart;
            if (shouldAutoRestart)
            {
                //Create new process and run
                SetupAndLaunch();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Attempts to launch the process
        /// </summary>
        /// <returns>Whether or not the start was a success.</returns>
        public bool Start()
        {
            return SetupAndLaunch();
        }

        /// <summary>
        /// Forcefully kills the process. Use with caution because kill provides no cleanup
        /// </summary>
        public void Stop()
        {
            try
            {
                Process.Kill();
            }
            catch
            {
                // Ignore any exceptions that might cause because the process is most likely to be not running anymore
            }
        }

        #endregion

        #region Private methods

        private bool SetupAndLaunch()
        {
            if (this.Process == null)
            {
                this.Process = new Process {EnableRaisingEvents = true};
                this.Process.Exited += OnProcessExited;
            }

            this._startInfo = new ProcessStartInfo(FileName, Arguments) {UseShellExecute = true};

            if (IsElevated)
            {
                this._startInfo.Verb = "runas";
            }
            this.Process.StartInfo = _startInfo;
            var result = this.Process.Start();

            if(JobWrapper != null)
            {
                JobWrapper.AddProcess(this.Process);
            }

            IsStarted = result;
            return result;
		}

        #endregion

        #region IProcessWrapperStatus

        public string FileName { get; private set; }
        public string Arguments { get; private set; }
        public bool AutoRestart { get; set; }
        public bool IsStarted
        {
            get
            {
                return this._isStarted;
            }
            private set
            {
                this._isStarted = value;
                OnPropertyChanged(PropertyUtility.GetPropertyName(() => IsStarted));
            }
        }

        public JobObject JobWrapper { get; private set; }

        public bool IsElevated
        {
            get
            {
                return this._isElevated;
            }
            set
            {
                this._isElevated = value;
                OnPropertyChanged(PropertyUtility.GetPropertyName(() => IsElevated));
            }
        }

        public Process Process { get; private set; }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
