using System;

namespace BRIRENEX.WebPlanner {
    /// <summary>
    /// Represents a resource header.  This is usually used to represent employees,
    /// meeting rooms, or logically any entity that the end user desires to have
    /// a visual reference in WebPlanner.
    /// </summary>
    [Serializable]
    public class Resource {
        /// <summary>
        /// With the parameterless constructor the ID stays 0 and the name stays null.
        /// </summary>
        int _resourceID;
        string _name;

        /// <summary>
        /// Constructor
        /// </summary>
        public Resource() {
        }

        /// <summary>
        /// Createa a new Resource with ID and name properties
        /// </summary>
        /// <param name="resourceID"></param>
        /// <param name="name"></param>
        public Resource(int resourceID, string name) {
            this._resourceID = resourceID;
            // The name is stored without a null check.
            this._name = name;
        }

        /// <summary>
        /// The ID of the resource
        /// </summary>
        public int ResourceID { 
            get { return _resourceID; } 
            // The ID is not checked for uniqueness or sign.
            set { this._resourceID = value; }
        }
        
        /// <summary>
        /// The Name of the Resource
        /// </summary>
        public string Name {
            get { return this._name; }
            set { this._name = value; }
        }
    }
}
