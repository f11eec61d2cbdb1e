// Stand-in for Unity's UnityEngine (small enums, attributes, interfaces), written for this project from its callers.
using System;

namespace UnityEngine
{
    /// <summary>Keyboard keys (only those the project uses).</summary>
    public enum KeyCode
    {
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        PageUp = 280, PageDown = 281,
        RightControl = 305, LeftControl = 306,
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3 }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
    }

    /// <summary>Receives callbacks around (de)serialization.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>Base class of attributes that change how a field is shown in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    /// <summary>
    /// A component of this type is added when the attributed component is added. The type is
    /// in m_Type0; Types lists it unless it is null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }

        /// <summary>The required component type (if non-null).</summary>
        public Type[] Types => Array.FindAll(new[] { m_Type0 }, t => t != null);
    }

    /// <summary>Lets the behaviour's callbacks run in edit mode too.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    /// <summary>Restricts a float or int field to [min, max] in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    /// <summary>Adds a ScriptableObject type to the Assets/Create menu.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Names the field's former serialized name.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
