/*
 * Parses a binary measurement file into header dictionaries and a three-dimensional count
 * histogram. initiateKeys first fills each dictionary with field names mapped to type codes in
 * byte order. The constructor then calls loadFile, which reads the whole file and lets
 * setProperties replace each code with the value decoded at a running offset. The file header
 * gives the offsets of the block header and the measurement description, the block header gives
 * the data offset, and getValues decodes 16-bit counts that loadFile copies into Block. The
 * dictionaries serve as the schema before loading and hold the results after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Datamodels
{
    public class SDTDataFile
    {

        /// <summary>
        /// Indexed [y][x][t], with t varying fastest in the file data; each element is an unsigned
        /// 16-bit count widened to int.
        /// </summary>
        public int[][][] Block;
        /// <summary>
        /// The histogram size is fixed here, not read from the file; with 256 on each axis loadFile
        /// needs at least 256 * 256 * 256 = 16,777,216 values.
        /// </summary>
        public int BlockWidth = 256;
        public int BlockHeight = 256;
        public int BlockDepth = 256;
        public int PhotonsPerCount = 100;
        public double TimePerChannel = 0.0;

        /// <summary>
        /// Before loading, each value is a type code string or a nested dictionary. setProperties
        /// reads fields in the dictionary's enumeration order, so the Add order in initiateKeys
        /// defines the byte layout.
        /// </summary>
        public Dictionary<string, object> FILE_HEADER = new Dictionary<string, object>();
        public Dictionary<string, object> BLOCK_HEADER = new Dictionary<string, object>();
        public Dictionary<string, object> MEASURE_INFO = new Dictionary<string, object>();
        /// <summary>
        /// This and the next two dictionaries are embedded as values in MEASURE_INFO, so reading
        /// MEASURE_INFO fills these same objects in place.
        /// </summary>
        public Dictionary<string, object> MEASURE_STOP_INFO = new Dictionary<string, object>();
        public Dictionary<string, object> MEASURE_FCS_INFO = new Dictionary<string, object>();
        public Dictionary<string, object> HIST_INFO = new Dictionary<string, object>();

        /// <summary>
        /// initiateKeys must run first, because setProperties decodes only the keys already
        /// present, and without them the key lookups in loadFile would throw KeyNotFoundException.
        /// </summary>
        public SDTDataFile(string path)
        {
            initiateKeys();
            loadFile(path);
        }

        /// <summary>
        /// Failures surface as exceptions, so the returned value is always true.
        /// </summary>
        bool loadFile(string path)
        {
            var totalBytes = File.ReadAllBytes(path);
            System.Console.WriteLine(totalBytes.Length);
            // The file header starts at byte 0 and spans 42 bytes (nine i2 and six i4 fields), so
            // data_block_offset is read from bytes 14 to 17.
            int index = 0;

            setProperties(totalBytes, ref FILE_HEADER, ref index);
            // These unboxing casts succeed only because the three fields are declared i4 and
            // decode to boxed int; an i2 field decodes to a boxed short, and casting that straight
            // to int throws InvalidCastException.
            int blockOffset = (int)FILE_HEADER["data_block_offset"];
            int blockLength = (int)FILE_HEADER["data_block_length"];
            var measOffset = (int)FILE_HEADER["meas_desc_block_offset"];
            // blockOffset is advanced by ref past the 22-byte block header, and measOffset is
            // likewise consumed when MEASURE_INFO is read; only their start values matter
            // afterwards.
            setProperties(totalBytes, ref BLOCK_HEADER, ref blockOffset);
            int dataOffset = (int)BLOCK_HEADER["data_offs"];

            setProperties(totalBytes, ref MEASURE_INFO, ref measOffset);

            var realBlock = getValues(totalBytes, dataOffset, blockLength);
            // The product is computed in long so that it cannot overflow int if the dimensions are
            // enlarged.
            if ((long)realBlock.Length < (long)BlockHeight * BlockWidth * BlockDepth)
                throw new InvalidDataException("data block is smaller than the histogram size");


            // Each innermost array is allocated zeroed and holds BlockDepth counts until the copy
            // below fills it.
            Block = new int[BlockHeight][][];
            for (int i = 0; i < BlockWidth; i++)
            {
                Block[i] = new int[BlockWidth][];
                for (int j = 0; j < BlockDepth; j++)
                    Block[i][j] = new int[BlockDepth];
            }

            // dat_pos walks realBlock sequentially, so Block[y][x][t] takes flat index (y *
            // BlockWidth + x) * BlockDepth + t; for y = 1, x = 2, t = 3 that is (256 + 2) * 256 +
            // 3 = 66051.
            for (int dat_pos = 0, y = 0; y < BlockHeight; y++)
                for (int x = 0; x < BlockWidth; x++)
                    for (int t = 0; t < BlockDepth; t++)
                    {
                        Block[y][x][t] = realBlock[dat_pos++];
                    }


            return true;
        }

        /// <summary>
        /// Decodes consecutive two-byte unsigned values from blockStartIndex in BitConverter's
        /// machine byte order, so on a little-endian machine the bytes 0x34 0x12 give 4660. The
        /// result has blockLength entries, and entry j comes from byte blockStartIndex + 2j, so
        /// only the first half of the entries (rounded up) are written and the rest stay 0.
        /// </summary>
        int[] getValues(byte[] allBytes, int blockStartIndex, int blockLength)
        {
            if (blockStartIndex < 0 || blockStartIndex > allBytes.Length)
                throw new InvalidDataException("data offset is outside the file");
            // Comparing against allBytes.Length - blockStartIndex, instead of adding the two
            // values, keeps the check free of int overflow; the first check makes sure the
            // subtraction is not negative.
            if (blockLength < 0 || blockLength > allBytes.Length - blockStartIndex)
                throw new InvalidDataException("data block length exceeds the file size");

            int[] block = new int[blockLength];
            int j = 0;
            for (int i = blockStartIndex; i < blockStartIndex + blockLength; i += 2)
                block[j++] = System.BitConverter.ToUInt16(allBytes, i);

            return block;
        }

        /// <summary>
        /// Decodes one field per key at dataIndex, stores the boxed value under that key and
        /// advances dataIndex by the field's size. The index is shared by ref with the caller, so
        /// after the call it points just past the record.
        /// </summary>
        void setProperties(byte[] data, ref Dictionary<string, object> listOfKeysAndValueTypes, ref int dataIndex)
        {

            int len = 0;
            // Iterating over a snapshot of the keys lets the loop overwrite values in the same
            // dictionary.
            foreach (string key in listOfKeysAndValueTypes.Keys.ToArray())
            {
                var type = listOfKeysAndValueTypes[key];
                object val = null;

                // The comparisons below are between object and string, so they match by reference.
                // They work because the codes come from identical string literals, which the
                // runtime interns; a code built at runtime would not match them.
                if (type is string)
                {
                    if (type == "i2")
                    {
                        len = 2;
                        val = System.BitConverter.ToInt16(data, dataIndex);

                    }
                    else if (type == "i4")
                    {
                        len = 4;
                        val = System.BitConverter.ToInt32(data, dataIndex);
                    }
                    else if (type == "u2")
                    {
                        len = 2;
                        val = System.BitConverter.ToUInt16(data, dataIndex);
                    }
                    else if (type == "u4")
                    {
                        len = 4;
                        val = System.BitConverter.ToUInt32(data, dataIndex);
                    }
                    else if (type == "f4")
                    {
                        len = 4;
                        val = System.BitConverter.ToSingle(data, dataIndex);
                    }
                    else if (type == "u1")
                    {
                        len = 1;
                        val = data[dataIndex];
                    }
                    else if (type.ToString().Contains("a"))
                    {
                        len = System.Convert.ToInt16(type.ToString().Substring(1));
                        val = System.Text.Encoding.UTF8.GetString(data, dataIndex, len);
                    }
                }
                else if (type is Dictionary<string, object>)
                {
                    var d = type as Dictionary<string, object>;
                    len = 0;
                    setProperties(data, ref d, ref dataIndex);
                    val = d;

                }
                else
                    throw new System.Exception("unknown type");

                listOfKeysAndValueTypes[key] = val;
                dataIndex = dataIndex + len;
            }
        }

        /// <summary>
        /// Returns the text after the last comma without its final character, so "x,y,i4;" gives
        /// "i4". A line without a comma counts as one piece, and an empty last piece makes
        /// Substring throw.
        /// </summary>
        string extractValue(string line)
        {

            var sp = line.Split(',');
            var sp2 = sp[sp.Length - 1];
            return sp2.Substring(0, sp2.Length - 1);
        }

        /// <summary>
        /// Uses Add, so a second call throws ArgumentException on the first duplicate key; the
        /// constructor calls it once.
        /// </summary>
        public void initiateKeys()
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

            // The block header spans 22 bytes, and data_offs sits at bytes 2 to 5 of it.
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

            // The three text fields take 9, 11 and 16 bytes, so meas_mode starts 36 bytes into the
            // record.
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
            // The nested records are read inline at this position, between cycles and image_x,
            // with their fields in their own Add order.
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
    }
}
