/*
 * Converts .TV web files into the text format written by Web.SaveAs. The file is read as one
 * string, and every Read method walks it with a shared cursor passed by reference. LoadWebTV reads
 * header strings, the registration date and time, the origin and three calibration points. It then
 * reads node lists for the frame, each radius, the aux spiral, the cap spiral and the hub, in that
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace TheseusAD
{
    public class WebFileConverter
    {
        public void ConvertFiles(string inputPath, string outputPath, string[] filenames)
        {
            foreach(string fname in filenames)
            {
                // Names are joined directly to the directory strings, so both paths must already
                // end with a separator.
                string newName = fname + ".txt";
                string oldName = fname + ".TV";
                var web = LoadWebTV(inputPath + oldName);
                web.SaveAs(outputPath + newName);
            }
        }

        public string ReadNextString(string data, ref int id)
        {
            // The prefix character's code is the length. Example: code 4 followed by four
            // characters returns those four and moves the cursor by 5.
            int len = data[id];
            string res = data.Substring(id + 1, len);
            id += len + 1;
            return res;
        }

        public Point ReadNextPoint(string data, ref int id)
        {
            int x = ReadNextInteger(data, ref id);
            int y = ReadNextInteger(data, ref id);
            return new Point(x, y);
        }

        public int ReadNextInteger(string data, ref int id)
        {
            // Codes of 64 or more carry the low 6 bits and continue into the next character, which
            // supplies the higher part. Example: codes 70 then 2 give 2*64 + 6 = 134.
            int res = data[id];
            ++id;
            if(res >= 64)
            {
                res = ReadNextInteger(data, ref id) * 64 + res - 64;
            }
            return res;
        }

        public List<Node> ReadNextWebClusterNodes(string className, int cId, string data, ref int id)
        {
            var r = new List<Node>();
            int count = ReadNextInteger(data, ref id);
            for(int i = 0; i < count; ++i)
            {
                // Every node starts thread-connected. The Cluster constructor then resets only the
                // last node's flag, for clusters other than Frame and Hub.
                var node = new Node(ReadNextPoint(data, ref id), className, cId, true);
                r.Add(node);
            }
            return r;
        }

        public Web LoadWebTV(string filename)
        {
            string data = File.ReadAllText(filename);
            int id = 0;
            var web = new Web();
            web.FileVersion = ReadNextString(data, ref id);
            web.Name = ReadNextString(data, ref id);
            web.Treatment = ReadNextString(data, ref id);
            web.Comment = ReadNextString(data, ref id);
            web.RegistProgName = ReadNextString(data, ref id);
            web.RegistTechName = ReadNextString(data, ref id);
            string tDate = ReadNextString(data, ref id);
            string tTime = ReadNextString(data, ref id);
            // A one-digit day or hour leaves the field one character short, so a leading zero is
            // added to fit the dd/MM/yy HH:mm pattern.
            string formattedTDate = (tDate.Length < 8 ? "0" + tDate : tDate) + " " + (tTime.Length < 5 ? "0" + tTime : tTime);
            web.RegistDateTime = DateTime.ParseExact(formattedTDate, "dd/MM/yy HH:mm", CultureInfo.InvariantCulture);
            web.Origin = ReadNextPoint(data, ref id);
            var floorLeft = ReadNextPoint(data, ref id);
            var floorRight = ReadNextPoint(data, ref id);
            var filmletAxis = ReadNextPoint(data, ref id);
            var unit = ReadNextString(data, ref id);
            web.RealityScale = new Scale(floorLeft, floorRight, filmletAxis, unit);
            web.Frame = new Cluster(web, "Frame", 0, ReadNextWebClusterNodes("Frame", 0, data, ref id));

            // The radius count is read once, and each radius gets its loop index as CId.
            for (int cId = 0, c = ReadNextInteger(data, ref id); cId < c; ++cId)
            {
                web.Radii.Add(new Cluster(web, "Radius", cId, ReadNextWebClusterNodes("Radius", cId, data, ref id)));
            }

            web.AuxSpiral = new Cluster(web, "AuxSpiral", 0, ReadNextWebClusterNodes("AuxSpiral", 0, data, ref id));

            web.CapSpiral = new Cluster(web, "CapSpiral", 0, ReadNextWebClusterNodes("CapSpiral", 0, data, ref id));

            web.Hub = new Cluster(web, "Hub", 0, ReadNextWebClusterNodes("Hub", 0, data, ref id));

            web.UpdateMinAndMaxXY();

            return web;
        }
    }
}
