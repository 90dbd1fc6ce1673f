/*
 * Launches configured external programs on a minute-based schedule and avoids starting a task
 * again while its previous launch is still alive. A one-minute timer re-reads the task list from
 * kioskSettings on each tick and uses minutes elapsed since construction to decide which tasks are
 * due. It starts each due task that taskRunning reports as stopped. runningTasks records the uid
 * and PID of each launch and is pruned by taskRunning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Timers;

namespace PelvoRa{
	public class scheduledTasks{

		private System.Timers.Timer tickTock;
		/// <summary>
		/// Schedules count minutes from when this object was created, not from the clock hour.
		/// </summary>
		private System.DateTime startedAt = DateTime.Now;

		private List<runningTask> runningTasks = new List<runningTask>();

		public scheduledTasks(){
			tickTock = new System.Timers.Timer();
            tickTock.Elapsed += new ElapsedEventHandler(this.checkAndRunTasks);
            tickTock.Interval = 60000; // every minute
            tickTock.Enabled = true;
		}

		private void checkAndRunTasks(System.Object source, ElapsedEventArgs a){
			// Truncated to whole minutes, so 14.9 minutes counts as 14.
			int timeSinceStart = (int)(DateTime.Now-this.startedAt).TotalMinutes;
			List<scheduledTask> scheduledTasks = kioskSettings.listScheduledTasks();
			int freq;
			double multiple;
			foreach (scheduledTask task in scheduledTasks){
				// ok and show are compared with the literal text "True"; a task whose freq is not
				// an integer is skipped.
				if (task.ok == "True"){
					if (int.TryParse(task.freq, out freq)) {
						multiple = (double)timeSinceStart / freq;
						// For freq 5, minutes 5, 10 and 15 match.
						if (multiple == Math.Round(multiple, 0)){
							if (!this.taskRunning(task.uid)){
								// task needs starting...
								string exe = Path.Combine(System.Environment.CurrentDirectory, task.ucmd) ;
					            Process p = new Process();
					            if (task.show != "True") {
					                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					            }
					            p.StartInfo.FileName = exe;
					            p.StartInfo.Arguments = task.uargs;
					            try {
					                p.Start();
					                this.runningTasks.Add(new runningTask(task.uid, p.Id));
					            } catch (Exception ex) {
					                kioskSettings.writeDebug("Scheduled task " + task.uid + " failed to start: " + exe, ex.Message);
					            }
					            // Releases only this handle; the started program keeps running and
					            // is later found by its recorded PID.
					            p.Dispose();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true if an entry for uid has a PID that appears in the current process list. An
		/// entry whose PID is gone is removed, at most one per call.
		/// </summary>
		private bool taskRunning(string uid){
			bool returnVal = false;
			runningTask oldTask = null;
			foreach (runningTask runningTask in this.runningTasks) {
				if (runningTask.uid == uid) {
					// exists in runningTasks...
					//see if PID is still running?
					Process[] processList = Process.GetProcesses();
					foreach (Process process in processList) {
						if (process.Id == runningTask.pid) {
							returnVal = true;
						}
					}
					if (!returnVal) { // was in runningTasks but was not still running - tidy up
						oldTask = runningTask;
					}
				}
			}
			if (oldTask != null) {
				runningTasks.Remove(oldTask);
			}
			return returnVal;
		}

	}

}
