/*
 * Shows a chosen object in a property grid through a wrapper that exposes only a filtered list of
 * property descriptors. The caller sets SelectedObject and any of four filters: attributes to
 * show, attributes to hide, property names to hide and property names to show. Each filter setter,
 * and each assignment that brings a new object type, rebuilds the shared descriptor list in
 * RefreshProperties. The SelectedObject setter then hands that list and the wrapper to the base
 * grid. Filtering uses TypeDescriptor lookups against the wrapped object, not the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Seagull.Framework.Controls
{
    public class FilteredPropertyGrid : PropertyGrid
    {
        private System.ComponentModel.IContainer components;

        private AttributeCollection _hiddenAttributes;
        private AttributeCollection _browsableAttributes;
        private string[] _browsableProperties;
        private string[] _hiddenProperties;

        /// <summary>
        /// Created on the first SelectedObject assignment and reused after that; while it is null,
        /// RefreshProperties does nothing, so filters set before any object is selected only take
        /// effect once one is.
        /// </summary>
        private GridObjectWrapper _wrapper;

        /// <summary>
        /// One list instance is cleared and refilled by RefreshProperties and passed to the wrapper
        /// on every SelectedObject assignment.
        /// </summary>
        private List<PropertyDescriptor> _propertyDescriptors = new List<PropertyDescriptor>();

        public FilteredPropertyGrid()
        {
            this.InitializeComponent();
            // The wrapper is still null here, so the grid starts with no object.
            base.SelectedObject = _wrapper;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public AttributeCollection BrowsableAttributes
        {
            get { return _browsableAttributes; }
            set
            {
                if (_browsableAttributes != value)
                {
                    // The two attribute filters exclude each other: setting the browsable set
                    // discards the hidden set, and HiddenAttributes does the reverse.
                    _hiddenAttributes = null;
                    _browsableAttributes = value;
                    this.RefreshProperties();
                }
            }
        }

        public AttributeCollection HiddenAttributes
        {
            get { return _hiddenAttributes; }
            set
            {
                if (value != _hiddenAttributes)
                {
                    _hiddenAttributes = value;
                    _browsableAttributes = null;
                    this.RefreshProperties();
                }
            }
        }

        public string[] BrowsableProperties
        {
            get { return _browsableProperties; }
            set
            {
                if (value != _browsableProperties)
                {
                    _browsableProperties = value;
                    this.RefreshProperties();
                }
            }
        }

        public string[] HiddenProperties
        {
            get { return _hiddenProperties; }
            set
            {
                if (value != _hiddenProperties)
                {
                    _hiddenProperties = value;
                    this.RefreshProperties();
                }
            }
        }

        public new object SelectedObject
        {
            get
            {
                if (_wrapper==null)
                {
                    return null;
                }

                return ((GridObjectWrapper)base.SelectedObject).SelectedObject;
            }
            set
            {
                if (_wrapper == null)
                {
                    _wrapper = new GridObjectWrapper(value);
                    RefreshProperties();
                }
                else if (_wrapper.SelectedObject != value)
                {
                    // Descriptors are rebuilt only when the new object could have other
                    // properties, meaning a null on either side or a different runtime type;
                    // swapping between two objects of one type keeps the current filtered list.
                    bool isDiffrentType = value == null || _wrapper.SelectedObject == null || value.GetType() != _wrapper.SelectedObject.GetType();
                    _wrapper.SelectedObject = value;

                    if (isDiffrentType)
                    {
                        RefreshProperties();
                    }
                }

                _wrapper.PropertyDescriptors = _propertyDescriptors;
                base.SelectedObject = _wrapper;
            }
        }

        private void RefreshProperties()
        {
            // can't do anything without an wrapper instance
            if (_wrapper == null)
            {
                return;
            }

            // The base set comes from the attribute filters: a non-empty browsable set starts from
            // nothing and adds only properties that carry one of those attributes, otherwise every
            // property is added and those carrying a hidden attribute are taken away.
            _propertyDescriptors.Clear();

            // work on browsable attributes first
            if (_browsableAttributes != null && _browsableAttributes.Count > 0)
            {
                foreach (Attribute attribute in _browsableAttributes)
                {
                    this.ShowAttribute(attribute);
                }
            }
            // then on hidden attributes.
            else
            {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(_wrapper.SelectedObject);

                foreach (PropertyDescriptor p in props)
                {
                    _propertyDescriptors.Add(p);
                }
                if (_hiddenAttributes != null)
                {
                    foreach (Attribute attribute in _hiddenAttributes)
                    {
                        this.HideAttribute(attribute);
                    }
                }
            }


            // The name filters look names up among all properties of the object; an unknown name
            // gives null, which ShowProperty skips and HideProperty finds nothing to remove for.
            PropertyDescriptorCollection allProps = TypeDescriptor.GetProperties(_wrapper.SelectedObject);

            // work on hidden properties first
            if (_hiddenProperties != null && _hiddenProperties.Length > 0)
            {
                foreach (string s in _hiddenProperties)
                {
                    HideProperty(allProps[s]);
                }
            }

            // then on browsable properties.
            // this is done since the HideProperty function removes duplicate entries
            if (_browsableProperties != null && _browsableProperties.Length > 0)
            {
                // Shown names are applied after hidden ones, so a name in both lists ends up
                // visible: HiddenProperties {"Name"} with BrowsableProperties {"Name"} removes
                // Name and then adds it back.
                foreach (string s in _browsableProperties)
                {
                    this.ShowProperty(allProps[s]);
                }
            }
        }

        private void HideAttribute(Attribute attribute)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(_wrapper.SelectedObject, new Attribute[] { attribute });
            // An attribute that no property of the object carries throws, which stops the rest of
            // the refresh.
            if (props == null || props.Count == 0)
            {
                throw new ArgumentException("Attribute not found", attribute.ToString());
            }
            foreach (PropertyDescriptor p in props)
            {
                this.HideProperty(p);
            }
        }

        private void ShowAttribute(Attribute attribute)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(_wrapper.SelectedObject, new Attribute[] { attribute });
            if (props == null || props.Count == 0)
            {
                throw new ArgumentException("Attribute not found", attribute.ToString());
            }
            foreach (PropertyDescriptor p in props)
            {
                this.ShowProperty(p);
            }
        }


        private void ShowProperty(PropertyDescriptor property)
        {
            // Skips null and anything already listed, so repeated filters never duplicate an
            // entry.
            if (property != null && !_propertyDescriptors.Contains(property))
            {
                _propertyDescriptors.Add(property);
            }
        }

        private void HideProperty(PropertyDescriptor property)
        {
            if (_propertyDescriptors.Contains(property))
            {
                _propertyDescriptors.Remove(property);
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
