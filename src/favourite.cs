/*
 * Stores a favourite's uid, label and url, and builds a one-line listing text from them.
 */
using System.Windows.Forms;

namespace PelvoRa{
	public class favourite{

		private string _uid;
        private string _label;
        private string _url;

        public string uid {
            get { return _uid; }
            set { _uid = value; }
        }
        public string label{
            get { return _label; }
            set { _label = value; }
        }
        public string url{
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Labels under 20 characters are padded with spaces to exactly 20, so label "Home" with
        /// url "x" gives "Home", 16 spaces, then " - x"; longer labels are not padded. A null label
        /// throws on Length.
        /// </summary>
        public string listing{
        	get{
                return (label.Length < 20) ? (label + "                    ").Substring(0, 20)+" - "+url : label +" - "+ url;
            }
        }

    }

}
