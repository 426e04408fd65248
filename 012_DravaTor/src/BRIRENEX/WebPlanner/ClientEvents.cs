/*
 * Holds the client script text for a planner header click, defaulting to empty, and round-trips it
 * through ISerializable under the key "HeaderClick", which GetObjectData writes and the protected
 * constructor reads back.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace BRIRENEX.WebPlanner {
	[Serializable]
	public class ClientEvents : ISerializable {
		private string _headerClick = string.Empty;

		public ClientEvents() { 
		}

		protected ClientEvents(SerializationInfo info, StreamingContext context) {
			_headerClick = info.GetString("HeaderClick");
		}

		[NotifyParentProperty(true), 
		DefaultValue(""),
		Description("Script executed when a click occurs on the Planner's Header.")]
		public string HeaderClick {
			get { return _headerClick; }
			set { _headerClick = value; }
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("HeaderClick", _headerClick);
		}
	}
}
