/*
 * Pairs a key fixed at construction with a value that notifies only when object.Equals sees a
 * change.
 */
namespace EvriNia.Settings.Bike {
	using Caliburn.Micro;

	public class KeyValueNotify<T> : PropertyChangedBase
	{
		public KeyValueNotify(object attr)
		{
			this.Key = attr;
		}
		public KeyValueNotify(object attr, T val)
		{
			this.Key = attr;
			this.Value = val;
		}

		public virtual object Key { get; private set; }

		public T Value
		{
			get { return _value; }
			set
			{
				// Setting an equal value, including null over null, raises nothing.
				if(object.Equals(_value, value))
					return;
				_value = value;
				NotifyOfPropertyChange(nameof(Value));
			}
		}

		private T _value;
	}
}
