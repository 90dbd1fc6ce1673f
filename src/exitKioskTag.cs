/*
 * Holds a tag's uid and epc as a pair of string properties; both are empty strings when the
 * constructor is called without arguments.
 */
using System.Windows.Forms;

namespace PelvoRa{
	public class exitKioskTag{

		private string _uid;
        private string _epc;

        public string uid {
            get { return _uid; }
            set { _uid = value; }
        }
        public string epc{
            get { return _epc; }
            set { _epc = value; }
        }

        public exitKioskTag(string uid="", string epc="") 
        {
            this.uid = uid;
            this.epc = epc;

        }

    }

}
