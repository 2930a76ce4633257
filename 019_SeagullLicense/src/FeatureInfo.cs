namespace Seagull.License
{
    /// <summary>
    /// A licensed feature: the minimum edition level it needs, its display name and descriptions. Level is
    /// writable because an OEM edition may lower it (see OemData).
    /// </summary>
    public class FeatureInfo
    {
        public FeatureInfo(int level, string name, string description, string longDescription, bool availableInTrial)
        {
            Level = level;
            Name = name;
            Description = description;
            LongDescription = longDescription;
            AvailableInTrial = availableInTrial;
        }

        public int Level { get; set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string LongDescription { get; private set; }

        public bool AvailableInTrial { get; private set; }
    }
}
