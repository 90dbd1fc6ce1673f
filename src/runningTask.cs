/*
 * Pairs a scheduled task's uid with the process id it was launched under, so scheduledTasks can
 * later check whether that process still exists.
 */
using System.Windows.Forms;
using System.Timers;

namespace PelvoRa{
	public class runningTask{

		private string _uid;
        private int _pid;

        public string uid {
            get { return _uid; }
            set { _uid = value; }
        }
        public int pid{
            get { return _pid; }
            set { _pid = value; }
        }

        public runningTask(string uid, int pid) 
        {
            this.uid = uid;
            this.pid = pid;
        }

	}

}
