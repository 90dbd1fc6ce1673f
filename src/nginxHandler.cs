/*
 * Runs a local nginx web server backed by a pool of php-cgi processes, and can relaunch it when it
 * stops. start writes a fresh nginx.conf, launches one php-cgi per port from 9000 upward, launches
 * nginx, then arms a 15-second timer. The timer's checkRunning handler refreshes running and calls
 * start again when autoRestart is set. stop disables that timer and kills every process named
 * php-cgi or nginx on the machine, not only the ones this class launched. isRunning judges state
 * purely by process names.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Management;
using System.Timers;

namespace PelvoRa{
	public class nginxHandler{

		/// <summary>
		/// Created by each start and disposed by stop; null until the first start.
		/// </summary>
		private System.Timers.Timer checkRunningTimer;
		/// <summary>
		/// Updated only by checkRunning, so it stays false until the first timer tick after start.
		/// </summary>
		public bool running = false;
		public bool autoRestart = false;

		/// <summary>
		/// autoRestart becomes true only when the AutoStartWebServer setting is exactly "Yes" and
		/// the server was not already running; otherwise it keeps its default of false.
		/// </summary>
		public nginxHandler(){
			if ((kioskSettings.getSetting("AutoStartWebServer", "") == "Yes")&&(!isRunning())){
				start();
				autoRestart = true;
			}
		}

		public void start(){
			if (!isRunning()){
				// isRunning can be false while one of nginx or php-cgi is still alive, so any
				// leftover processes and the previous timer are cleared before a new set is
				// launched.
				this.stop();

				int phpThreads;
				// phpThreads becomes the exclusive end port: the default 6 gives 9006, so ports
				// 9000 to 9005. If the setting does not parse, TryParse leaves 0, the end is 9000,
				// and no php-cgi is started or listed in the upstream.
				int.TryParse(kioskSettings.getSetting("phpThreads", "6"), out phpThreads);
				phpThreads = phpThreads + 9000;

				String nginxThreads = kioskSettings.getSetting("nginxThreads", "2");

				string nginxConfigPath = System.Environment.CurrentDirectory+"\\nginx\\conf\\nginx.conf";
				// Overwrites nginx.conf on each start. The upstream loop here and the launch loop
				// below share the same bounds, so nginx lists exactly the ports php-cgi binds.
				using (System.IO.StreamWriter writer = new System.IO.StreamWriter(nginxConfigPath, false)) {
					
					writer.WriteLine("worker_processes  "+nginxThreads+";");
					writer.WriteLine("events {");
					writer.WriteLine("    worker_connections  1024;");
					writer.WriteLine("}");
					writer.WriteLine("http {");
					writer.WriteLine("    upstream php_farm {");
					for (int i = 9000; i < phpThreads; i++) {
						writer.WriteLine("        server 127.0.0.1:"+i.ToString()+" weight=1;");
					}
					writer.WriteLine("    }");
					writer.WriteLine("    include       mime.types;");
					writer.WriteLine("    default_type  application/octet-stream;");
					writer.WriteLine("    sendfile        on;");
					writer.WriteLine("    keepalive_timeout  65;");
					writer.WriteLine("    client_max_body_size 128M;");
					writer.WriteLine("    server {");
					writer.WriteLine("        listen       8000;");
					writer.WriteLine("        server_name  localhost;");
					writer.WriteLine("        location / {");
					writer.WriteLine("            root   html;");
					writer.WriteLine("            index  index.php index.html index.htm;");
					writer.WriteLine("        }");
					writer.WriteLine("        error_page   500 502 503 504  /50x.html;");
					writer.WriteLine("        location = /50x.html {");
					writer.WriteLine("        root   html;");
					writer.WriteLine("        }");
					writer.WriteLine("        location ~ \\.php$ {");
					writer.WriteLine("        root           html;");
					writer.WriteLine("        fastcgi_read_timeout 120s;");
					writer.WriteLine("        fastcgi_pass   php_farm;");
					writer.WriteLine("        fastcgi_index  index.php;");
					writer.WriteLine("        fastcgi_param  SCRIPT_FILENAME  $document_root$fastcgi_script_name;");
					writer.WriteLine("        include        fastcgi_params;");
					writer.WriteLine("        }");
					writer.WriteLine("    }");
					writer.WriteLine("}");
				}

				string phpExe = Path.Combine(Environment.CurrentDirectory, @"nginx\nginxphp\php-cgi.exe");
				for (int i = 9000; i < phpThreads; i++) {
					Process phpCGI = new Process();
					phpCGI.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					phpCGI.StartInfo.FileName = phpExe;
					// -b makes php-cgi listen for FastCGI on the given local address and port.
					phpCGI.StartInfo.Arguments = @"-b127.0.0.1:"+i.ToString();
					phpCGI.Start();

				}

				string nginxExe = Path.Combine(Environment.CurrentDirectory, @"nginx\nginx");
				ProcessStartInfo nginxProcess = new ProcessStartInfo(nginxExe);
				// nginx runs from its own folder, so relative paths such as html in the generated
				// config resolve there.
				nginxProcess.WorkingDirectory = Path.Combine(Environment.CurrentDirectory, @"nginx");
				System.Diagnostics.Process.Start(nginxProcess);

				
				// A new timer is made on every start; the stop call above disposed the previous
				// one.
				checkRunningTimer = new System.Timers.Timer();
                checkRunningTimer.Elapsed += new ElapsedEventHandler(this.checkRunning);
                checkRunningTimer.Interval = 15000; // every 15 secs
                checkRunningTimer.Enabled = true;


			}
		}

		/// <summary>
		/// Runs on a timer thread. When autoRestart is on and isRunning is false, start tears
		/// everything down and relaunches. Exceptions from start are swallowed so they do not
		/// escape the timer callback.
		/// </summary>
		public void checkRunning(System.Object source, ElapsedEventArgs e){
			running = this.isRunning();
			try {
				if ((this.autoRestart)&&(!running)) {
                    this.start();
                }
            } catch (Exception) {
            }
		}


		public void stop(){

			if (checkRunningTimer != null) {
				checkRunningTimer.Enabled = false;
				checkRunningTimer.Dispose();
			}
			// Kill failures, such as a process that already exited or cannot be ended, are ignored
			// so the remaining processes are still tried.
			Process[] processList = Process.GetProcessesByName("php-cgi");
			foreach (Process process in processList){
				try {
				process.Kill();
				} catch (SystemException){
				}
			}
			Process[] processList2 = Process.GetProcessesByName("nginx");
			Array.Reverse(processList2);
			foreach (Process process in processList2){
				try {
				process.Kill();
				} catch (SystemException){
				}
			}
		}

		/// <summary>
		/// True only when more than one nginx process and at least one php-cgi process exist; a
		/// single nginx process counts as not running.
		/// </summary>
		public bool isRunning() {
			bool nginxRunning = false;
			bool phpRunning = false;
			Process[] processList = Process.GetProcessesByName("nginx");
			if (processList.Count() > 1) {
				nginxRunning = true;
			}
			if (nginxRunning) {
				Process[] processList2 = Process.GetProcessesByName("php-cgi");
				if (processList2.Count() > 0) {
					phpRunning = true;
				}
			}
			if ((nginxRunning) && (phpRunning)) {
				return true;
			} else {
				return false;
			}
		}




	}
}
