/*
 * Five attribute classes each capture a single constructor argument and expose it through a
 * get-only property, with no validation or conversion. Reading them back is left to reflection
 * elsewhere.
 */
using System;

namespace WelnoVia.Localization
{
    /// <summary>
    /// AllowMultiple false permits at most one instance per target, while AttributeTargets.All lets
    /// it be placed on any element, enum members included.
    /// </summary>
    [AttributeUsage( AttributeTargets.All , AllowMultiple = false ) , Serializable]
    public class LocalizedDescriptionAttribute :
        System.Attribute
    {
        private string m_description;
        public LocalizedDescriptionAttribute( string description )
        {
            m_description = description;
        }
        public string Description
        {
            get
            {
                return m_description;
            }
        }
    }

    [AttributeUsage( AttributeTargets.All , AllowMultiple = false ) , Serializable]
    public class IsActiveAttribute :
        System.Attribute
    {
        private bool m_isActive;
        public IsActiveAttribute( bool isAct )
        {
            m_isActive = isAct;
        }
        public bool IsActivedValue
        {
            get
            {
                return m_isActive;
            }
        }
    }

    [AttributeUsage( AttributeTargets.All , AllowMultiple = false ) , Serializable]
    public class LocalizedNameAttribute :
        System.Attribute
    {
        private string m_name;
        public LocalizedNameAttribute( string name )
        {
            m_name = name;
        }
        public string Name
        {
            get
            {
                return m_name;
            }
        }
    }

    [AttributeUsage( AttributeTargets.All , AllowMultiple = false ) , Serializable]
    public class OrderUIAttribute :
        System.Attribute
    {
        /// <summary>
        /// The order value is kept as text; nothing here parses it as a number.
        /// </summary>
        private string m_order;

        public OrderUIAttribute( string order )
        {
            m_order = order;
        }

        public string StringOrderUI
        {
            get
            {
                return m_order;
            }
        }
    }

    /// <summary>
    /// Unlike the others, this one may be applied only to enum declarations and cannot be
    /// subclassed; it holds a Type rather than text.
    /// </summary>
    [AttributeUsage( AttributeTargets.Enum , AllowMultiple = false ) , Serializable]
    public sealed class LocalizedResourceAttribute :
        System.Attribute
    {
        private Type m_type;
        public LocalizedResourceAttribute( Type type )
        {
            m_type = type;
        }
        public Type Type
        {
            get
            {
                return m_type;
            }
        }
    }
}
