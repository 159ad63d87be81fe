/*
 * A data holder for one career task: its id, type, multi-task flag, target Value, the user's
 * UserValue, a finished flag and a description. It is shaped for XML serialization, with the
 * scalar identifiers and flags written as attributes.
 */
using System;

using System.Xml.Serialization;

using alroVel.Synchronization;

using log4net;
using alroVel.Api;


namespace alroVel.User
{
    public class dravivioUserCareerTask
    {
        private int _id;
        private int _typeId;
        private bool _isMultiTask;
        private string _description;
        private int _value;
        private int _userValue;
        private bool _isFinished;

        [XmlAttribute]
        public int Id { get { return _id; } set { _id = value; } }
        [XmlAttribute]
        public int TypeId { get { return _typeId; } set { _typeId = value; } }
        [XmlAttribute]
        public bool IsMultiTask { get { return _isMultiTask; } set { _isMultiTask = value; } }
        /// <summary>
        /// Type is a typed view over TypeId and stores nothing of its own. XmlIgnore keeps it out
        /// of the XML because TypeId is already written. The cast accepts any int, including one
        /// with no named enum member.
        /// </summary>
        [XmlIgnore]
        [dravivioSynchronizationMark(false)]
        public dravivioUserCareerTaskType Type { get { return (dravivioUserCareerTaskType)TypeId; } set { TypeId = (int)value; } }
        [XmlAttribute]
        public bool IsFinished { get { return _isFinished; } set { _isFinished = value; } }
        /// <summary>
        /// UserValue, Value and Description have no XmlAttribute mark, so they are serialized as
        /// elements.
        /// </summary>
        public int UserValue { get { return _userValue; } set { _userValue = value; } }
        public int Value { get { return _value; } set { _value = value; } }
        public string Description { get { return _description; } set { _description = value; } }



    }
}
