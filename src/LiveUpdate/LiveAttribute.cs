/*
 * Holds an attribute type and name with an untyped COM object reference, all set only in the
 * constructor and exposed through read-only properties.
 */
using System;

namespace pelrora.LiveUpdate
{
    class LiveAttribute
    {
        private LiveAttributeType m_type;
        private string m_name;
        private Object m_comReference;

        public LiveAttribute(LiveAttributeType type, string name, Object comReference)
        {
            m_type = type;
            m_name = name;
            m_comReference = comReference;
        }

        public LiveAttributeType type { get { return m_type; } }
        public string name { get { return m_name; } }
        public Object comReference { get { return m_comReference; } }
    }
}
