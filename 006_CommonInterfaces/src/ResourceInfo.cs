/*
 * Holds one logged message: its level, time, error code, text, and the server and computer it
 * concerns. Equality checks only ErrorCode and Description, so entries that differ only in date,
 * level or machine count as equal.
 */
namespace CommonInterfaces
{
    using System;

    [Serializable]
    internal class ResourceInfo
    {
        public bool bShowInHex;
        public Level MessageLevel;
        public DateTime Date;
        public uint ErrorCode;
        public string DestinationComputerName;
        public string Description;
        public string ServerName;
        public string ComputerName;
        public string Source = "";
        public enum Level
        {
            Error,
            Warning,
            Information
        }

        public ResourceInfo(string sServerName, string sComputerName)
        {
            this.MessageLevel = Level.Warning;
            this.Date = DateTime.Now;
            this.ErrorCode = 0;
            this.DestinationComputerName = "";
            this.Description = "";
            this.ServerName = sServerName;
            this.ComputerName = sComputerName;
            this.bShowInHex = false;
        }

        /// <summary>
        /// Leaves ServerName and ComputerName null, and sets every other field to the same default
        /// as the two-argument constructor.
        /// </summary>
        public ResourceInfo() : this(null, null)
        {
        }

        public ResourceInfo Clone()
        {
            // The constructor stamps DateTime.Now, so Date is copied afterwards to keep the
            // original time instead of the clone's creation time.
            ResourceInfo resourceInfo = new ResourceInfo(this.ServerName, this.ComputerName);
            resourceInfo.MessageLevel = this.MessageLevel;
            resourceInfo.Date = this.Date;
            resourceInfo.ErrorCode = this.ErrorCode;
            resourceInfo.DestinationComputerName = this.DestinationComputerName;
            resourceInfo.Description = this.Description;
            resourceInfo.bShowInHex = this.bShowInHex;
            return resourceInfo;
        }

        public override bool Equals(object obj)
        {
            if (obj is ResourceInfo)
            {
                ResourceInfo s = obj as ResourceInfo;
                if (s.ErrorCode == this.ErrorCode && s.Description == this.Description)
                {
                    return true;
                }
                return false;
            }
            // Anything that is not a ResourceInfo, including null, falls back to reference
            // equality and so compares unequal.
            return base.Equals(obj);
        }
    }
}
