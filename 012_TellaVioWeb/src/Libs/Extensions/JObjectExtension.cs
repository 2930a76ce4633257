/*
 * Walks a JSON token tree depth-first. It calls an optional callback for each object and for each
 * property before descending into that property's value.
 */
using Newtonsoft.Json.Linq;
using System;

namespace TellaVio.Web.Libs.Extensions
{
    public static class JObjectExtension
    {
        public static void WalkNode(this JToken node, Action<JObject> objectAction = null, Action<JProperty> propertyAction = null)
        {

            if (node.Type == JTokenType.Object)
            {
                if(objectAction != null)
                {
                    // The object callback runs before any of the object's properties are visited.
                    objectAction((JObject)node);
                }
                foreach (JProperty child in node.Children<JProperty>())
                {
                    if (propertyAction != null)
                    {
                        propertyAction(child);
                    }
                    // child.Value is read after the property callback, so the walk descends into
                    // whatever value the property holds at that point.
                    WalkNode(child.Value, objectAction, propertyAction);
                }
            }
            else if (node.Type == JTokenType.Array)
            { 
                // Arrays get no callback of their own; only their elements are walked. Scalar
                // tokens end the recursion without any callback.
                foreach (JToken child in node.Children())
                { 
                    WalkNode(child, objectAction, propertyAction);
                }
            }
        }
    }
}
