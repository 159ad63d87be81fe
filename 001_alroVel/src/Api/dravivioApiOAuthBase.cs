using System;


namespace alroVel.Api
{
    /// <summary>
    /// Provides a predefined implementation of OAuth for Api consumption
    /// </summary>
    public class dravivioApiOAuthBase
    {
        /// <summary>
        /// Class to store an OAuth query parameter
        /// </summary>
        public class QueryParameter
        {
            private String name;
            private String value;

            /// <summary>
            /// Name and value are stored as given and cannot change afterwards.
            /// </summary>
            public QueryParameter(String name, String value)
            {
                this.name = name;
                this.value = value;
            }
            public String Name
            {
                get { return name; }
            }

            public String Value
            {
                get { return value; }
            }
        }
    }
}
