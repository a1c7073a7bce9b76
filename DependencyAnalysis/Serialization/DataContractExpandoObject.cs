/*
 * A data-contract-serializable property bag: dynamic member writes and Set store values in one
 * string-keyed dictionary, which is serialized together with Name and TypeName.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.Serialization;

namespace DependencyAnalysis.Serialization
{
	[Serializable]
	[DataContract]
	[KnownType(typeof(List<DataContractExpandoObject>))]
    public class DataContractExpandoObject : DynamicObject, IReportObject
	{
		private Dictionary<string, object> _properties = new Dictionary<string, object>();

		[DataMember(Order = 1)]
		public Dictionary<string, object> Properties
	    {
			get { return _properties; }
			set { _properties = value; }
	    }

		[DataMember(Order = 2)]
		public string Name { get; set; }

		[DataMember(Order = 3)]
		public string TypeName { get; set; }

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			// A missing key leaves result null, and returning true stops the runtime from raising
			// a binder error, so reading an unset member yields null.
			_properties.TryGetValue(binder.Name, out result);
			return true;
		}

        public void Set(string key, object value)
        {
            _properties[key] = value;
        }

		public override bool TrySetMember(SetMemberBinder binder, object value)
		{
			_properties[binder.Name] = value;
			return true;
		}
    }
}
