// Stand-in for the Unity engine (not the engine itself): the value types and attributes the
// launcher's scripts use, plus AOT.MonoPInvokeCallback and Mono.Xml.SecurityParser, which Unity's
// runtime holds. SecurityParser hands the parsing on to System.Xml.
using System;
using System.Security;
using System.Xml;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 one { get { return new Vector2(1, 1); } }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public static implicit operator Color32(Color c)
        {
            return new Color32 { r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b), a = ToByte(c.a) };
        }

        static byte ToByte(float f) { return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public void Set(float x, float y, float width, float height) { this = new Rect(x, y, width, height); }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
    }

    /// <summary>
    /// Nothing reads these markers in this stub; no field is serialized or shown in an inspector,
    /// unlike Unity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu name is ignored here; Unity uses it to place the component in its editor menu.
        /// </summary>
        public AddComponentMenu(string menuName) { }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}

namespace Mono.Xml
{
    public class SecurityParser
    {
        SecurityElement mRoot;

        public void LoadXml(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            mRoot = ToElement(doc.DocumentElement);
        }

        public SecurityElement ToXml()
        {
            return mRoot;
        }

        static SecurityElement ToElement(XmlElement node)
        {
            var element = new SecurityElement(node.Name);
            foreach (XmlAttribute attribute in node.Attributes)
            {
                element.AddAttribute(attribute.Name, SecurityElement.Escape(attribute.Value));
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement) element.AddChild(ToElement((XmlElement)child));
                else if (child is XmlText) element.Text = SecurityElement.Escape(child.Value);
            }
            return element;
        }
    }
}
