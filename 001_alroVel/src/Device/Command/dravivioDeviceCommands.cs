/*
 * Result and command types for device commands: a result records success and the moment it was
 * built, a failure result adds an error message with success fixed to false, and the generic
 * subclasses expose their object-typed stored value or parameter as T by casting it.
 */
using System;


namespace alroVel.Device.Command
{
    public class dravivioDeviceCommandResult
    {
        protected bool _success;
        protected object returnedValue;
        /// <summary>
        /// Set by the field initializer when the result object is created, so TimeOfFinish is the
        /// construction time.
        /// </summary>
        private DateTime finishTime = DateTime.Now; 
        public object ReturnedValue
        {
            get { return returnedValue; }
        }
        public bool Success
        {
            get
            {
                return this._success;
            }
        }
        public DateTime TimeOfFinish
        {
            get
            {
                return this.finishTime;
            }
        }
        public dravivioDeviceCommandResult(bool success)
        {
            this._success = success;
        }
    }

    public class dravivioDeviceCommandFailResult :dravivioDeviceCommandResult
    {
        string _errMesssage;
        public string ErrorMessage
        {
            get
            {
                return this._errMesssage;
            }
          }
        public dravivioDeviceCommandFailResult(string err) : base(false)
        {
            _errMesssage = err;       
        }
    }

    public class dravivioDeviceCommandResult<T> : dravivioDeviceCommandResult
    {
        /// <summary>
        /// Hides the base ReturnedValue with a cast of the same stored object to T; code holding a
        /// reference of the base type still gets the uncast object.
        /// </summary>
        public new T ReturnedValue
        {
            get { return (T)returnedValue; }
        }

        public dravivioDeviceCommandResult(bool success, T ret)
            : base(success)
        {
            this._success = success;
            this.returnedValue = ret;
        }
    }

    public class dravivioDeviceCommand<T> :dravivioDeviceCommand
    {
        public T Parameter
        {
            get
            {
                return (T)parameter;
            }
        }
        public dravivioDeviceCommand(dravivioDeviceCommandType type, T parameter)
            : base(type)
        {
            this.parameter = parameter;
        }
    }

}
