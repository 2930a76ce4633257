/*
 * Acts as the type descriptor that a PropertyGrid queries in place of SelectedObject. Only the
 * descriptors in PropertyDescriptors are offered as properties. Attributes, converter, editor,
 * events and names are passed through to TypeDescriptor for SelectedObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Seagull.Framework.Controls
{
    /// <summary>
    /// Shows SelectedObject to a PropertyGrid through the PropertyDescriptors list only, which
    /// FilteredPropertyGrid fills with the properties it lets through.
    /// </summary>
    internal class GridObjectWrapper : ICustomTypeDescriptor
    {
        public GridObjectWrapper(object selectedObject)
        {
            SelectedObject = selectedObject;
            PropertyDescriptors = new List<PropertyDescriptor>();
        }

        public object SelectedObject { get; set; }

        public List<PropertyDescriptor> PropertyDescriptors { get; set; }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, because the list has already been chosen.
            return GetProperties();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Each call copies the list into a new read-only collection, so later changes to the
            // list show only on the next query.
            return new PropertyDescriptorCollection(PropertyDescriptors.ToArray(), true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The grid reads and writes property values on this owner, so edits reach
            // SelectedObject and not the wrapper.
            return SelectedObject;
        }

        /// <summary>
        /// The true argument makes TypeDescriptor skip any custom type descriptor of SelectedObject
        /// itself.
        /// </summary>
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(SelectedObject, true); }
        public string GetClassName() { return TypeDescriptor.GetClassName(SelectedObject, true); }
        public string GetComponentName() { return TypeDescriptor.GetComponentName(SelectedObject, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(SelectedObject, true); }
        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(SelectedObject, true); }
        public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(SelectedObject, true); }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(SelectedObject, editorBaseType, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(SelectedObject, attributes, true); }
        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(SelectedObject, true); }
    }
}
