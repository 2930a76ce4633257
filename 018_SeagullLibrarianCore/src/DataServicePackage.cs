namespace Seagull.Librarian.Core {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DataServiceMaintenanceTasksTaskSchedule : RwLock, System.ICloneable, System.IEquatable<DataServiceMaintenanceTasksTaskSchedule> {
        
        private DataServiceMaintenanceTasksTaskFrequencyType frequencyField;
        
        private bool frequencyFieldSpecified;
        
        private System.DayOfWeek dayOfWeekField;
        
        private bool dayOfWeekFieldSpecified;
        
        private System.DateTime timeField;
        
        private bool timeFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DataServiceMaintenanceTasksTaskFrequencyType Frequency {
            get {
                return GetValueWithLock(ref frequencyField);
            }
            set {
                SetValueWithLock(ref frequencyField, value);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FrequencySpecified {
            get {
                return GetValueWithLock(ref frequencyFieldSpecified);
            }
            set {
                SetValueWithLock(ref frequencyFieldSpecified, value);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DayOfWeek DayOfWeek {
            get {
                return GetValueWithLock(ref dayOfWeekField);
            }
            set {
                SetValueWithLock(ref dayOfWeekField, value);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DayOfWeekSpecified {
            get {
                return GetValueWithLock(ref dayOfWeekFieldSpecified);
            }
            set {
                SetValueWithLock(ref dayOfWeekFieldSpecified, value);
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="dateTime")]
        public System.DateTime Time {
            get {
                return GetValueWithLock(ref timeField);
            }
            set {
                SetValueWithLock(ref timeField, value);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeSpecified {
            get {
                return GetValueWithLock(ref timeFieldSpecified);
            }
            set {
                SetValueWithLock(ref timeFieldSpecified, value);
            }
        }

        /// <summary>
        /// Deep copy share nothing.  This clone only copies the values.
        /// </summary>
        public object Clone() {
            return new DataServiceMaintenanceTasksTaskSchedule() {
                Frequency = this.Frequency,
                FrequencySpecified = this.FrequencySpecified,
                DayOfWeek = this.DayOfWeek,
                DayOfWeekSpecified = this.DayOfWeekSpecified,
                Time = this.Time,
                TimeSpecified = this.TimeSpecified,
            };
        }

        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public static bool operator ==(DataServiceMaintenanceTasksTaskSchedule x, DataServiceMaintenanceTasksTaskSchedule y) {
            return XmlDataServiceHelper.Equal(x, y);
        }

        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public static bool operator !=(DataServiceMaintenanceTasksTaskSchedule x, DataServiceMaintenanceTasksTaskSchedule y) {
            return !(x == y);
        }

        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public override bool Equals(object obj) {
            return XmlDataServiceHelper.Equals(this, obj);
        }

        /// <summary>
        /// Hash based on value
        /// </summary>
        public override int GetHashCode() {
            return Frequency.GetHashCode() ^ DayOfWeek.GetHashCode() ^ Time.GetHashCode();
        }

        #region IEquatable<XmlDataServicePackageType> Members
        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public bool Equals(DataServiceMaintenanceTasksTaskSchedule other) {
            if (object.ReferenceEquals(other, null))
                return false;
            else
                return  Frequency == other.Frequency &&
                        FrequencySpecified == other.FrequencySpecified &&
                        DayOfWeek == other.DayOfWeek &&
                        DayOfWeekSpecified == other.DayOfWeekSpecified &&
                        Time == other.Time &&
                        TimeSpecified == other.TimeSpecified;
        }
        #endregion
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DataServiceMaintenanceTasksTaskAction : RwLock, System.ICloneable, System.IEquatable<DataServiceMaintenanceTasksTaskAction> {
        
        private DataServiceMaintenanceTasksTaskActionCategory categoryField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DataServiceMaintenanceTasksTaskActionCategory Category {
            get {
                return GetValueWithLock(ref categoryField);
            }
            set {
                SetValueWithLock(ref categoryField, value);
            }
        }

        /// <summary>
        /// Deep copy share nothing.  This clone only copies the values.
        /// </summary>
        public object Clone() {
            return new DataServiceMaintenanceTasksTaskAction() {
                Category = this.Category,
            };
        }

        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public static bool operator ==(DataServiceMaintenanceTasksTaskAction x, DataServiceMaintenanceTasksTaskAction y) {
            return XmlDataServiceHelper.Equal(x, y);
        }

        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public static bool operator !=(DataServiceMaintenanceTasksTaskAction x, DataServiceMaintenanceTasksTaskAction y) {
            return !(x == y);
        }

        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public override bool Equals(object obj) {
            return XmlDataServiceHelper.Equals(this, obj);
        }

        /// <summary>
        /// Hash based on value
        /// </summary>
        public override int GetHashCode() {
            int hash = 0;
            if (!object.ReferenceEquals(Category, null)) {
                hash = hash ^ Category.GetHashCode();
            }
            return hash;
        }

        #region IEquatable<XmlDataServicePackageType> Members
        /// <summary>
        /// Compare this type against another based on value.
        /// </summary>
        public bool Equals(DataServiceMaintenanceTasksTaskAction other) {
            if (object.ReferenceEquals(other, null))
                return false;
            else
                return Category == other.Category;
        }
        #endregion
    }
}
