// Stand-in for the Alien reader SDK (nsAlienRFID2): parsing of text tag lists and text notifications.
// A tag line holds comma-separated "Name:Value" fields, e.g. "Tag:E200 3411 0000, Count:3, Ant:0";
// header lines of a notification start with '#'.
using System;
using System.Collections.Generic;

namespace nsAlienRFID2
{
    public interface ITagInfo
    {
        string TagID { get; }
        int Antenna { get; }
    }

    public class TagInfo : ITagInfo
    {
        public string TagID { get; set; }
        public int Antenna { get; set; }
    }

    public class NotifyInfo
    {
        public ITagInfo[] TagList { get; set; }
    }

    public static class AlienUtils
    {
        /// <summary>Returns the number of tags parsed; tagInfos is null when there are none.</summary>
        public static int ParseTextTagList(string data, out TagInfo[] tagInfos)
        {
            var tags = new List<TagInfo>();
            foreach (string raw in (data ?? string.Empty).Split('\r', '\n'))
            {
                TagInfo tag = ParseTagLine(raw.Trim());
                if (tag != null) tags.Add(tag);
            }
            tagInfos = tags.Count > 0 ? tags.ToArray() : null;
            return tags.Count;
        }

        public static void ParseTextNotification(string data, out NotifyInfo notifyInfo)
        {
            TagInfo[] tags;
            ParseTextTagList(data, out tags);
            notifyInfo = new NotifyInfo { TagList = tags };
        }

        private static TagInfo ParseTagLine(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) return null;
            TagInfo tag = null;
            int antenna = 0;
            foreach (string field in line.Split(','))
            {
                int colon = field.IndexOf(':');
                if (colon < 0) continue;
                string name = field.Substring(0, colon).Trim();
                string value = field.Substring(colon + 1).Trim();
                if (name.Equals("Tag", StringComparison.OrdinalIgnoreCase)) tag = new TagInfo { TagID = value };
                else if (name.Equals("Ant", StringComparison.OrdinalIgnoreCase)) int.TryParse(value, out antenna);
            }
            if (tag != null) tag.Antenna = antenna;
            return tag;
        }
    }
}
