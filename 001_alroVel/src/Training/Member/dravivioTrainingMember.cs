/*
 * Base class for any participant in a training. The constructor hooks the training's start, finish
 * and time-change events to overridable handlers that do nothing here, and Dispose unhooks them,
 * so Dispose must be called to release the training's references. Subclasses store their latest
 * attribute values in lastActivityValues and raise ValueChanged through the weak event field.
 * Other code reads those values by attribute.
 */
using System.Linq;

namespace alroVel.Training.Member
{
	public delegate void dravivioMemberAttributeValueAction(dravivioTrainingMember sender, dravivioAttributeValue attributeValue);

	public abstract class dravivioTrainingMember: dravivioPropertyChangeNotificator, dravivioITrainingMember
	{
		protected readonly dravivioTraining training;

		public event dravivioMemberAttributeValueAction ValueChanged
		{
			add { _ValueChanged += value; }
			remove { _ValueChanged -= value; }
		}
		/// <summary>
		/// Subclasses raise the event through this field; the accessors above only forward to it.
		/// </summary>
		protected dravivioWeakEvent<dravivioMemberAttributeValueAction> _ValueChanged;

		public dravivioTraining Training { get { return training; } }

		public virtual string MemberName { get { return null; } }
		public virtual string MemberAvatarUrl { get { return null; } }
		public virtual string MemberCountryCode { get { return null; } }
		public virtual float MemberWeight { get { return 0; } }

        public dravivioTrainingMember(dravivioTraining training)
		{
            if (training == null)
                throw new System.ArgumentNullException("training");

			this.training = training;

			training.TrainingTimeChanged += training_TrainingTimeChanged;
			training.TrainingFinished += training_TrainingFinished;
			training.TrainingStarted += training_TrainingStarted;
		}

		protected virtual void training_TrainingStarted(dravivioTraining training)
		{
		}

		protected virtual void training_TrainingFinished(dravivioTraining training)
		{
		}

		protected virtual void training_TrainingTimeChanged(dravivioTraining training)
		{
		}

		/// <summary>
		/// Null until a subclass fills it, and lookups then return null instead of throwing.
		/// </summary>
		protected dravivioAttributeValue[] lastActivityValues;
		public dravivioAttributeValue[] LastActivityValues
		{
			get
			{
				return lastActivityValues;
			}
		}

		public dravivioAttributeValue GetLastActivityValueByAttribute(dravivioAttribute AttributeType)
		{
			if (lastActivityValues == null)
				return null;

			// If several values share an attribute, the first one in the array wins.
			return lastActivityValues.FirstOrDefault(obj => obj.Attribute == AttributeType);
		}

        public virtual void Dispose()
        {
			training.TrainingTimeChanged -= training_TrainingTimeChanged;
			training.TrainingFinished -= training_TrainingFinished;
			training.TrainingStarted -= training_TrainingStarted;
        }
    }
}
