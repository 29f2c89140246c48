using System.Collections.Generic;

namespace Talrenix.Accessories.Data
{
    public class RackData
    {
        private const string EMPTY = "Empty";
        /// <summary>
        /// Racks start as "Empty" until a status has been parsed.
        /// </summary>
        public string Rack1 { get; private set; } = EMPTY;

        public string Rack2 { get; private set; } = EMPTY;

        public string Rack3 { get; private set; } = EMPTY;

        public string Rack4 { get; private set; } = EMPTY;

        public string Rack5 { get; private set; } = EMPTY;
        /// <summary>
        /// Stays null per slot until set by a parse.
        /// </summary>
        public string[] DetectedLayout = new string[5];

        /// <summary>
        /// Gets the number of racks connected to LC-Probe currently.
        /// </summary>
        public int DetectedRackCount => 0
            + (Rack1.Equals(EMPTY) ? 0 : 1)
            + (Rack2.Equals(EMPTY) ? 0 : 1)
            + (Rack3.Equals(EMPTY) ? 0 : 1)
            + (Rack4.Equals(EMPTY) ? 0 : 1)
            + (Rack5.Equals(EMPTY) ? 0 : 1);

        internal RackData()
        {
        }

        /// <summary>
        /// Convert the received rack str arr to meaningful rack configuration.
        /// </summary>
        /// <param name="rackList"></param>
        internal void SetRackData(List<string> rackList)
        {
            // Entries past the fifth are ignored.
            for (int i = 0; i < rackList.Count; i++)
            {
                // A code not in the table throws KeyNotFoundException, leaving earlier slots
                // already updated.
                string rackName = rackNamesByCode[rackList[i]];
                switch (i)
                {
                    case 0:
                        Rack1 = rackName;
                        DetectedLayout[i] = Rack1;
                        break;
                    case 1:
                        Rack2 = rackName;
                        DetectedLayout[i] = Rack2;
                        break;
                    case 2:
                        Rack3 = rackName;
                        DetectedLayout[i] = Rack3;
                        break;
                    case 3:
                        Rack4 = rackName;
                        DetectedLayout[i] = Rack4;
                        break;
                    case 4:
                        Rack5 = rackName;
                        DetectedLayout[i] = Rack5;
                        break;
                }
            }
        }

        /// <summary>
        /// Rack dictionary constant with names of possible racks
        /// run this data through dictionary to get the corresponding rack name.
        /// Results will be used to build the rack for setting info.
        /// </summary>
        private static Dictionary<string, string> rackNamesByCode = new Dictionary<string, string>()
        {
           {"0000", EMPTY},
           {"0001", "Talrenix 21" },
           {"0010", "Talrenix 60" },
           {"0011", "Talrenix 80" },
           {"0100", "Talrenix 90" },
           {"0101", "Talrenix 96" },
           {"0110", "Micro 96" },
           {"0111", "Janus 60" }
        };
    }
}
