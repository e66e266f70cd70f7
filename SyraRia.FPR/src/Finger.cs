using SyraRia.OAE.Domain;

namespace SyraRia.FPR
{
    ///<summary>
    ///This class used to save the fingerid and whether it is enrolled or not.
    ///Used to store current user's configuration to a list.
    ///</summary>
    public class Finger
    {

        /// <summary>
        /// Gets or sets the finger ID.
        /// </summary>
        /// <value>The finger ID.</value>
        public int FingerID 
        { 
            get { return (int)fingerType; }
            set { fingerType = (eFingerType)value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [finger enroll].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [finger enroll]; otherwise, <c>false</c>.
        /// </value>
        public bool FingerEnroll { get; set; }

        private eFingerType fingerType;
    }

}
