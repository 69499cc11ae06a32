/*
 * Parses a binary file laid out as a file header, a block header and a measurement description,
 * then loads its 16-bit counts into a 256×256×256 array. InitiateKeys fills the header
 * dictionaries with field names and type codes in file order. setProperties then reads each field
 * at a running byte offset and replaces its type code with the parsed value. LoadFile follows
 * offsets from the file header to the block header and the measurement description, and from the
 * block header to the count data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace CYNOVIK.Core.IO
{
    public class SdtFileReader
    {
        /// <summary>
        /// InitiateKeys must run before LoadFile, because setProperties reads the type codes it
        /// stores. The field initializers have already created the dictionaries by this point.
        /// LoadFile's return value is dropped, so errors surface only as exceptions.
        /// </summary>
        public SdtFileReader(String path)
        {
            InitiateKeys();

            LoadFile(path);
        }


        private bool LoadFile(String path)
        {
            // The whole file is held in memory, and every offset below indexes into this array.
            byte[] allBytes = File.ReadAllBytes(path);

            int currentDataIndex = 0;
            // The file header starts at byte 0, and setProperties moves currentDataIndex past it.
            setProperties(allBytes, ref FILE_HEADER, ref currentDataIndex);

            // These unboxing casts work only because the fields are declared "i4" and so hold
            // boxed Int32. A field declared "i2" holds a boxed Int16, and casting it to int this
            // way throws InvalidCastException.
            int blockStartIndex = (int)FILE_HEADER["data_block_offset"];
            int blockLength = (int)FILE_HEADER["data_block_length"];

            int measureIndex = (int)FILE_HEADER["meas_desc_block_offset"];

            setProperties(allBytes, ref BLOCK_HEADER, ref blockStartIndex);

            int blockPositionIndex = (int)BLOCK_HEADER["data_offs"];

            // Parsing MEASURE_INFO also fills MEASURE_STOP_INFO, MEASURE_FCS_INFO and HIST_INFO,
            // because they are nested inside it as the same dictionary instances.
            setProperties(allBytes, ref MEASURE_INFO, ref measureIndex);

            // The counts start at the block header's data_offs. The file header's
            // data_block_length sets how far getValues reads.
            int[] sourceValues = getValues(allBytes, blockPositionIndex, blockLength);

            Block = new int[BlockHeight][][];
            for (int i = 0; i < BlockWidth; i++)
            {
                Block[i] = new int[BlockWidth][];
                for (int j = 0; j < BlockDepth; j++)
                {
                    Block[i][j] = new int[BlockDepth];
                }
            }

            int counterx = 0;

            // Values are taken in x, y, z order, so Block[x][y][z] comes from index (x *
            // BlockWidth + y) * BlockDepth + z. With 256 per side, Block[1][0][3] is value 65539.
            // sourceValues needs at least 16,777,216 entries, or this loop throws
            // IndexOutOfRangeException.
            for (int x = 0; x < BlockHeight; x++)
            {
                for (int y = 0; y < BlockWidth; y++)
                {
                    for (int z = 0; z < BlockDepth; z++)
                    {
                        Block[x][y][z] = sourceValues[counterx++];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads unsigned 16-bit counts, widened to int, starting at blockStartIndex.
        /// </summary>
        private int[] getValues(byte[] allBytes, int blockStartIndex, int blockLength)
        {
            int[] ret = new int[blockLength];
            int counter = 0;
            
            // blockLength is treated as a byte count here. The loop reads blockLength / 2 two-byte
            // values in the machine's byte order, so only the first half of ret is filled and the
            // rest stays 0.
            for (int i = blockStartIndex; i < blockStartIndex + blockLength; i += 2)
            {
                ret[counter++] =  BitConverter.ToUInt16(allBytes, i);
            }
            return ret;
        }

        /// <summary>
        /// Reads each field at dataIndex, stores the parsed value under the same key and moves
        /// dataIndex past the field. After a dictionary has been parsed it holds values rather than
        /// type codes.
        /// </summary>
        private void setProperties(byte[] data, ref Dictionary<String, Object> listOfKeysAndValueTypes, ref int dataIndex)
        {
            int length = 0;
            // The keys are copied to an array because the loop writes back into the same
            // dictionary. Fields are read in the order the keys enumerate, which must be the order
            // InitiateKeys added them.
            foreach (String key in listOfKeysAndValueTypes.Keys.ToArray())
            {
                Object value = listOfKeysAndValueTypes[key];
                Object v = null;
                // Type codes work as follows: i2 and i4 are signed, u1, u2 and u4 are unsigned,
                // and f4 is a float, with the digit giving the size in bytes.
                if (value is String)
                {

                    if (value == "i2")
                    {
                        length = 2;
                        v = BitConverter.ToInt16(data, dataIndex);
                    }
                    else if (value == "i4")
                    {
                        length = 4;
                        v = BitConverter.ToInt32(data, dataIndex);
                    }
                    else if (value == "u2")
                    {
                        length = 2;
                        v = BitConverter.ToUInt16(data, dataIndex);
                    }
                    else if (value == "u4")
                    {
                        length = 4;
                        v = BitConverter.ToUInt32(data, dataIndex);
                    }
                    else if (value == "u1")
                    {
                        length = 1;
                        v = data[dataIndex];
                    }
                    else if (value == "f4")
                    {
                        length = 4;
                        v = BitConverter.ToSingle(data, dataIndex);
                    }
                    else if (value.ToString().Contains("a"))
                    {
                        length = Convert.ToInt16(value.ToString().Substring(1));
                        v = Encoding.UTF8.GetString(data, dataIndex, length);
                    }
                }
                else if (value is Dictionary<String, Object>)
                {
                    // The recursive call moves dataIndex through the whole sub-structure itself.
                    // length is therefore set to 0 so the offset is not moved a second time.
                    Dictionary<String, Object> dict = value as Dictionary<String, Object>;
                    setProperties(data, ref dict, ref dataIndex);
                    v = dict;
                    length = 0;
                }
                else
                {
                    // Reached for any value that is neither a string nor a dictionary. This means
                    // parsing an already-parsed dictionary again throws here.
                    throw new Exception("unknown type");
                }
                listOfKeysAndValueTypes[key] = v;
                dataIndex += length;
            }
        }

        /// <summary>
        /// Returns the last comma-separated field without its final character, so "x,y,42;" gives
        /// "42". A line without commas uses the whole line, and an empty last field makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private String extractValue(String line)
        {
            String[] splitResult = line.Split(new char[] { ',' });
            String tempStr = splitResult[splitResult.Length - 1];
            return tempStr.Substring(0, tempStr.Length - 1);
        }

        /// <summary>
        /// Lists each structure's fields in the exact order they are stored in the file, because
        /// setProperties reads them back to back with no gaps. Inserting, removing or reordering an
        /// entry shifts every later field.
        /// </summary>
        private void InitiateKeys()
        {
            FILE_HEADER.Add("revision", "i2");
            FILE_HEADER.Add("info_offset", "i4");
            FILE_HEADER.Add("info_length", "i2");
            FILE_HEADER.Add("setup_offs", "i4");
            FILE_HEADER.Add("setup_length", "i2");
            FILE_HEADER.Add("data_block_offset", "i4");
            FILE_HEADER.Add("no_of_data_blocks", "i2");
            FILE_HEADER.Add("data_block_length", "i4");
            FILE_HEADER.Add("meas_desc_block_offset", "i4");
            FILE_HEADER.Add("no_of_meas_desc_blocks", "i2");
            FILE_HEADER.Add("meas_desc_block_length", "i2");
            FILE_HEADER.Add("header_valid", "i2");
            FILE_HEADER.Add("reserved1", "i4");
            FILE_HEADER.Add("reserved2", "i2");
            FILE_HEADER.Add("chksum", "i2");


            BLOCK_HEADER.Add("block_no", "i2");
            BLOCK_HEADER.Add("data_offs", "i4");
            BLOCK_HEADER.Add("next_block_offs", "i4");
            BLOCK_HEADER.Add("block_type", "i2");
            BLOCK_HEADER.Add("meas_desc_block_no", "i2");
            BLOCK_HEADER.Add("lblock_no", "i4");
            BLOCK_HEADER.Add("block_length", "i4");


            MEASURE_STOP_INFO.Add("status", "u2");
            MEASURE_STOP_INFO.Add("flags", "u2");
            MEASURE_STOP_INFO.Add("stop_time", "f4");
            MEASURE_STOP_INFO.Add("cur_step", "i4");
            MEASURE_STOP_INFO.Add("cur_cycle", "i4");
            MEASURE_STOP_INFO.Add("cur_page", "i4");
            MEASURE_STOP_INFO.Add("min_sync_rate", "f4");
            MEASURE_STOP_INFO.Add("min_cfd_rate", "f4");
            MEASURE_STOP_INFO.Add("min_tac_rate", "f4");
            MEASURE_STOP_INFO.Add("min_adc_rate", "f4");
            MEASURE_STOP_INFO.Add("max_sync_rate", "f4");
            MEASURE_STOP_INFO.Add("max_cfd_rate", "f4");
            MEASURE_STOP_INFO.Add("max_tac_rate", "f4");
            MEASURE_STOP_INFO.Add("max_adc_rate", "f4");
            MEASURE_STOP_INFO.Add("reserved1", "i4");
            MEASURE_STOP_INFO.Add("reserved2", "f4");


            MEASURE_FCS_INFO.Add("chan", "u2");
            MEASURE_FCS_INFO.Add("fcs_decay_calc", "u2");
            MEASURE_FCS_INFO.Add("mt_resol", "u4");
            MEASURE_FCS_INFO.Add("cortime", "f4");
            MEASURE_FCS_INFO.Add("calc_photons", "u4");
            MEASURE_FCS_INFO.Add("fcs_points", "i4");
            MEASURE_FCS_INFO.Add("end_time", "f4");
            MEASURE_FCS_INFO.Add("overruns", "u2");
            MEASURE_FCS_INFO.Add("fcs_type", "u2");
            MEASURE_FCS_INFO.Add("cross_chan", "u2");
            MEASURE_FCS_INFO.Add("mod", "u2");
            MEASURE_FCS_INFO.Add("cross_mod", "u2");
            MEASURE_FCS_INFO.Add("cross_mt_resol", "u4");

           
            HIST_INFO.Add("fida_time", "f4");
            HIST_INFO.Add("filda_time", "f4");
            HIST_INFO.Add("fida_points", "i4");
            HIST_INFO.Add("filda_points", "i4");
            HIST_INFO.Add("mcs_time", "f4");
            HIST_INFO.Add("mcs_points", "i4");


            MEASURE_INFO.Add("time", "a9");
            MEASURE_INFO.Add("date", "a11");
            MEASURE_INFO.Add("mod_ser_no", "a16");
            MEASURE_INFO.Add("meas_mode", "i2");
            MEASURE_INFO.Add("cfd_ll", "f4");
            MEASURE_INFO.Add("cfd_lh", "f4");
            MEASURE_INFO.Add("cfd_zc", "f4");
            MEASURE_INFO.Add("cfd_hf", "f4");
            MEASURE_INFO.Add("syn_zc", "f4");
            MEASURE_INFO.Add("syn_fd", "i2");
            MEASURE_INFO.Add("syn_hf", "f4");
            MEASURE_INFO.Add("tac_r", "f4");
            MEASURE_INFO.Add("tac_g", "i2");
            MEASURE_INFO.Add("tac_of", "f4");
            MEASURE_INFO.Add("tac_ll", "f4");
            MEASURE_INFO.Add("tac_lh", "f4");
            MEASURE_INFO.Add("adc_re", "i2");
            MEASURE_INFO.Add("eal_de", "i2");
            MEASURE_INFO.Add("ncx", "i2");
            MEASURE_INFO.Add("ncy", "i2");
            MEASURE_INFO.Add("page", "u2");
            MEASURE_INFO.Add("col_t", "f4");
            MEASURE_INFO.Add("rep_t", "f4");
            MEASURE_INFO.Add("stopt", "i2");
            MEASURE_INFO.Add("overfl", "u1");
            MEASURE_INFO.Add("use_motor", "i2");
            MEASURE_INFO.Add("steps", "u2");
            MEASURE_INFO.Add("offset", "f4");
            MEASURE_INFO.Add("dither", "i2");
            MEASURE_INFO.Add("incr", "i2");
            MEASURE_INFO.Add("mem_bank", "i2");
            MEASURE_INFO.Add("mod", "a16");
            MEASURE_INFO.Add("syn_th", "f4");
            MEASURE_INFO.Add("dead_time_comp", "i2");
            MEASURE_INFO.Add("polarity_l", "i2");
            MEASURE_INFO.Add("polarity_f", "i2");
            MEASURE_INFO.Add("polarity_p", "i2");
            MEASURE_INFO.Add("linediv", "i2");
            MEASURE_INFO.Add("accumulate", "i2");
            MEASURE_INFO.Add("flbck_y", "i4");
            MEASURE_INFO.Add("flbck_x", "i4");
            MEASURE_INFO.Add("bord_u", "i4");
            MEASURE_INFO.Add("bord_l", "i4");
            MEASURE_INFO.Add("pix_time", "f4");
            MEASURE_INFO.Add("pix_clk", "i2");
            MEASURE_INFO.Add("trigger", "i2");
            MEASURE_INFO.Add("scan_x", "i4");
            MEASURE_INFO.Add("scan_y", "i4");
            MEASURE_INFO.Add("scan_rx", "i4");
            MEASURE_INFO.Add("scan_ry", "i4");
            MEASURE_INFO.Add("fifo_typ", "i2");
            MEASURE_INFO.Add("epx_div", "i4");
            MEASURE_INFO.Add("mod_code", "u2");
            MEASURE_INFO.Add("mod_fpga_ver", "u2");
            MEASURE_INFO.Add("overflow_corr_factor", "f4");
            MEASURE_INFO.Add("adc_zoom", "i4");
            MEASURE_INFO.Add("cycles", "i4");
            // The nested structures are added as the dictionary objects themselves. Their fields
            // are therefore read at this point in the measurement description, and the public
            // fields see the parsed values afterwards.
            MEASURE_INFO.Add("StopInfo", MEASURE_STOP_INFO);
            MEASURE_INFO.Add("FCSInfo", MEASURE_FCS_INFO);

            MEASURE_INFO.Add("image_x", "i4");
            MEASURE_INFO.Add("image_y", "i4");
            MEASURE_INFO.Add("image_rx", "i4");
            MEASURE_INFO.Add("image_ry", "i4");
            MEASURE_INFO.Add("xy_gain", "i2");
            MEASURE_INFO.Add("master_clock", "i2");
            MEASURE_INFO.Add("adc_de", "i2");
            MEASURE_INFO.Add("det", "i2");
            MEASURE_INFO.Add("x_axis", "i2");
            MEASURE_INFO.Add("MeasHISTInfo", HIST_INFO);

        }

      
        /// <summary>
        /// Each dictionary maps a field name to its type code until LoadFile runs. After that it
        /// holds the boxed value instead: a short, int, ushort, uint, byte, float, string or nested
        /// dictionary.
        /// </summary>
        public Dictionary<String, Object> FILE_HEADER = new Dictionary<String, Object>();
        public Dictionary<String, Object> BLOCK_HEADER = new Dictionary<String, Object>();
        public Dictionary<String, Object> MEASURE_INFO = new Dictionary<String, Object>();
        public Dictionary<String, Object> MEASURE_STOP_INFO = new Dictionary<String, Object>();
        public Dictionary<String, Object> MEASURE_FCS_INFO = new Dictionary<String, Object>();
        public Dictionary<String, Object> HIST_INFO = new Dictionary<String, Object>();

        /// <summary>
        /// These sizes shape the Block array, and the count data must hold their product in values.
        /// </summary>
        public int BlockWidth = 256;
        public int BlockHeight = 256;
        public int BlockDepth = 256; 

        /// <summary>
        /// Indexed as [x][y][z] and filled by LoadFile.
        /// </summary>
        public int[][][] Block;

        public int PhotonsPerCount = 100;

        public double TimePerChannel;
    }
}
