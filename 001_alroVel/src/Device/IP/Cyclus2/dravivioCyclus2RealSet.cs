/*
 * Holds the crank length and the front and rear counts configured for the real trainer, starting
 * at 0.1725, 53 and 12. Any change through a setter marks the set as needing configuration.
 * SetAsConfigurated clears that mark, and dravivioDeviceCyclus2 calls it when the device
 * acknowledges its cycle-set message.
 */
namespace alroVel.Device.IP.Cyclus2
{
    public class dravivioCyclus2RealSet
    {
        private int front= 53;
        private int rear = 12;
        private double crank = 0.1725;
        private bool needreset = true;

        /// <summary>
        /// Internal so that only code in this assembly can declare the values applied.
        /// </summary>
        internal void SetAsConfigurated()
        {
            needreset = false;
        }

        public int FrontCount
        {
            get
            {
                return front;
            }
            set
            {
                // Assigning an unchanged value leaves the configuration mark untouched.
                // CheckSettings relies on this when it reassigns all three values on every routine
                // tick.
                if (front == value)
                {
                    return;
                }
                front = value;
                needreset = true;
            }
        }

        public int RearCount
        {
            get
            {
                return rear;
            }
            set
            {
                if (rear == value)
                {
                    return;
                }
                rear = value;
                needreset = true;
            }
        }
        public double Crank
        {
            get
            {
                return crank;
            }
            set
            {
                if (value == crank)
                {
                    return;
                }
                crank = value;
                needreset = true;
            }
        }

        /// <summary>
        /// True from construction until the first SetAsConfigurated, and again after any real
        /// change.
        /// </summary>
        public bool NeedConfigure
        {
            get { return needreset; }
        }
    }
}
