/*
 * Wraps an SDTDataFile behind a Data property backed by a private field; the parameterless
 * constructor leaves it null.
 */
namespace Datamodels
{
    public class SDTData
    {
        private SDTDataFile _data;

        public SDTData(SDTDataFile SDTDataFile)
        {
            Data = SDTDataFile;
        }

        public SDTData()
        {
            
        }

        public SDTDataFile Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
