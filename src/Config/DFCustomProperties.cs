/*
 * Groups custom property definitions by level (file, group, channel) in three lists that start
 * empty.
 */
using System.Collections.Generic;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFCustomProperties
    {
        public DFCustomProperties()
        {
            FileProperties = new List<DFCustomProperty>();
            GroupProperties = new List<DFCustomProperty>();
            ChannelProperties = new List<DFCustomProperty>();
        }

        public List<DFCustomProperty> FileProperties { get; set; }

        public List<DFCustomProperty> GroupProperties { get; set; }

        public List<DFCustomProperty> ChannelProperties { get; set; }

        /// <summary>
        /// Sums the three list counts, e.g. 2 file, 0 group and 3 channel properties give 5; a list
        /// set to null makes this throw.
        /// </summary>
        public int TotalProperties()
        {
            return FileProperties.Count + GroupProperties.Count + ChannelProperties.Count;
        }


    }
}
