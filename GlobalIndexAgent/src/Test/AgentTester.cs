/*
 * A small test window drives a job's loop through two buttons. Start calls StartJob and Stop calls
 * EndJob, and the two buttons swap enabled state, so only the opposite action is offered next. The
 * Stop button's enabled state is the only record of whether the job runs.
 */
using System;
using System.Windows.Forms;
using Fenlalio.CommonLibrary.WindowsServicesBase.Jobs;

namespace AlneDex.GlobalIndex.Agent.Test
{
    /// <summary>
    /// The /debug window: starts and stops the given service's job loop, and stops it when closed.
    /// </summary>
    public class AgentTester : Form
    {
        private readonly SelfMonitoringAgentJob _job;
        private readonly Button _startButton = new Button { Text = "Start", Left = 10, Top = 10 };
        /// <summary>
        /// Stop starts disabled because SetRunning has not been called yet.
        /// </summary>
        private readonly Button _stopButton = new Button { Text = "Stop", Left = 100, Top = 10, Enabled = false };

        public AgentTester(SelfMonitoringAgentJob p_job)
        {
            _job = p_job;
            Text = p_job.GetType().Name;
            Width = 220;
            Height = 90;
            _startButton.Click += (p_sender, p_args) => SetRunning(true);
            _stopButton.Click += (p_sender, p_args) => SetRunning(false);
            // Stop is enabled only after Start, so closing calls EndJob only when StartJob was the
            // last call.
            FormClosing += (p_sender, p_args) => { if (_stopButton.Enabled) SetRunning(false); };
            Controls.Add(_startButton);
            Controls.Add(_stopButton);
        }

        private void SetRunning(bool p_running)
        {
            if (p_running)
                _job.StartJob();
            else
                _job.EndJob();
            // The buttons change only after the job call returns, so if StartJob or EndJob throws
            // they keep their previous state.
            _startButton.Enabled = !p_running;
            _stopButton.Enabled = p_running;
        }
    }
}
