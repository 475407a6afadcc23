/*
 * Exposes the backend RFID record under lowercase property names. It converts the epoch creation
 * time to a DateTime and inverts the blocked flag.
 */
using Norrivio.Chargers.BackendCommon;
using System;

namespace LanreDex.Models
{
    public class RfidCard: RFIDData
    {
        public string value { get=>Value; }
        /// <summary>
        /// Returns the opposite of Blocked: true when the card is not blocked. The empty setter
        /// ignores assignments.
        /// </summary>
        public bool blocked { get
            {
                bool res = false;
                if ((bool)Blocked)
                {
                    res = false; 
                }
                else { res = true; }
                
                return res;
            }
            set { }
        }
        public DateTime? creationDate { get => Epochtime.ToDateTime(CreationDateEpochtime); }
        public string comments { get=>Comments; }
        public bool deleted { get=>(bool)Deleted; }
    }
}
