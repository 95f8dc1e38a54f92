// Stand-in for the ERP framework's DAC and graph attributes (no registry serves the framework).
// Most attributes only carry settings; the cache (Cache.cs) reads them and does the work.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
	public enum PXPersistingCheck { Null, NullOrBlank, Nothing }
	public enum PXUIVisibility { Undefined, Visible, SelectorVisible, Invisible }
	public enum PXCacheRights { Denied, Select, Update, Insert, Delete }
	public enum PXConfirmationType { Always, IfDirty }

	/// <summary>Base of every field attribute; one copy is attached to each cache.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Parameter | AttributeTargets.Method, AllowMultiple = true)]
	public abstract class PXEventSubscriberAttribute : Attribute
	{
		protected internal string _FieldName;
		protected internal int _FieldOrdinal;
		public string FieldName => _FieldName;
		public virtual void CacheAttached(PXCache sender) { }
		internal virtual PXEventSubscriberAttribute Clone() => (PXEventSubscriberAttribute)MemberwiseClone();
	}

	/// <summary>An attribute whose own class attributes (field type, UI) apply to the field too.</summary>
	public abstract class PXAggregateAttribute : PXEventSubscriberAttribute
	{
		internal IEnumerable<PXEventSubscriberAttribute> Parts() =>
			GetType().GetCustomAttributes(typeof(PXEventSubscriberAttribute), true).Cast<PXEventSubscriberAttribute>();
	}

	public interface IPXFieldDefaultingSubscriber { void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e); }
	public interface IPXRowInsertedSubscriber { void RowInserted(PXCache sender, PXRowInsertedEventArgs e); }
	public interface IPXRowSelectedSubscriber { void RowSelected(PXCache sender, PXRowSelectedEventArgs e); }

	// Field types
	public abstract class PXFieldTypeAttribute : PXEventSubscriberAttribute
	{
		public bool IsKey { get; set; }
		public Type BqlField { get; set; }
		internal virtual bool IsDB => true;
		internal virtual Type ValueType => typeof(string);
	}
	public class PXDBStringAttribute : PXFieldTypeAttribute
	{
		public PXDBStringAttribute() { }
		public PXDBStringAttribute(int length) { Length = length; }
		public int Length { get; set; }
		public bool IsUnicode { get; set; }
		public bool IsFixed { get; set; }
		public string InputMask { get; set; }
	}
	public class PXDBLocalizableStringAttribute : PXDBStringAttribute { public PXDBLocalizableStringAttribute(int length) : base(length) { } }
	public class PXStringAttribute : PXDBStringAttribute
	{
		public PXStringAttribute() { }
		public PXStringAttribute(int length) : base(length) { }
		internal override bool IsDB => false;
	}
	public class PXDBIntAttribute : PXFieldTypeAttribute
	{
		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		internal override Type ValueType => typeof(int);
	}
	public class PXIntAttribute : PXDBIntAttribute { internal override bool IsDB => false; }
	public class PXDBIdentityAttribute : PXDBIntAttribute { }
	public class PXDBShortAttribute : PXFieldTypeAttribute { internal override Type ValueType => typeof(short); }
	public class PXDBBoolAttribute : PXFieldTypeAttribute { internal override Type ValueType => typeof(bool); }
	public class PXBoolAttribute : PXDBBoolAttribute { internal override bool IsDB => false; }
	public class PXDBDateAttribute : PXFieldTypeAttribute { internal override Type ValueType => typeof(DateTime); }
	public class PXDBGuidAttribute : PXFieldTypeAttribute { internal override Type ValueType => typeof(Guid); }
	public class PXNoteAttribute : PXDBGuidAttribute { }
	public class PXDBTimestampAttribute : PXFieldTypeAttribute { internal override Type ValueType => typeof(byte[]); }
	public class PXDBCreatedByIDAttribute : PXDBGuidAttribute { }
	public class PXDBLastModifiedByIDAttribute : PXDBGuidAttribute { }
	public class PXDBCreatedByScreenIDAttribute : PXDBStringAttribute { }
	public class PXDBLastModifiedByScreenIDAttribute : PXDBStringAttribute { }
	public class PXDBCreatedDateTimeAttribute : PXDBDateAttribute { }
	public class PXDBLastModifiedDateTimeAttribute : PXDBDateAttribute { }

	// Defaults
	public class PXDefaultAttribute : PXEventSubscriberAttribute
	{
		public PXDefaultAttribute() { }
		public PXDefaultAttribute(object value) { Constant = value; }
		public PXDefaultAttribute(Type source) { Source = source; }
		public object Constant { get; }
		public Type Source { get; }
		public PXPersistingCheck PersistingCheck { get; set; } = PXPersistingCheck.Null;
	}
	/// <summary>
	/// In this stub, PXDBDefault only copies the source value when the row is inserted, the same as
	/// PXDefault. The framework's PXDBDefault also rewrites the field at save with the parent's
	/// saved key, such as a newly assigned identity.
	/// </summary>
	public class PXDBDefaultAttribute : PXDefaultAttribute { public PXDBDefaultAttribute(Type source) : base(source) { } }
	public class PXUnboundDefaultAttribute : PXDefaultAttribute { public PXUnboundDefaultAttribute(object value) : base(value) { PersistingCheck = PXPersistingCheck.Nothing; } }
	public class PXLineNbrAttribute : PXEventSubscriberAttribute { public PXLineNbrAttribute(Type counter) { Counter = counter; } public Type Counter { get; } }
	public class PXParentAttribute : PXEventSubscriberAttribute { public PXParentAttribute(Type select) { Select = select; } public Type Select { get; } }
	public class PXFormulaAttribute : PXEventSubscriberAttribute { public PXFormulaAttribute(Type formula) { Formula = formula; } public Type Formula { get; } }
	public class PXDBChildIdentityAttribute : PXEventSubscriberAttribute { public PXDBChildIdentityAttribute(Type identity) { Identity = identity; } public Type Identity { get; } }

	// UI
	public class PXUIFieldAttribute : PXEventSubscriberAttribute
	{
		public string DisplayName { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Visible { get; set; } = true;
		public PXUIVisibility Visibility { get; set; }
		public PXCacheRights MapEnableRights { get; set; }
		public PXCacheRights MapViewRights { get; set; }

		public static void SetEnabled<F>(PXCache cache, object row, bool value) where F : IBqlField => cache.UI(row, typeof(F).Name).Enabled = value;
		public static void SetEnabled(PXCache cache, object row, string field, bool value) => cache.UI(row, field).Enabled = value;
		public static void SetVisible<F>(PXCache cache, object row, bool value) where F : IBqlField => cache.UI(row, typeof(F).Name).Visible = value;
		public static void SetReadOnly<F>(PXCache cache, object row, bool value) where F : IBqlField => cache.UI(row, typeof(F).Name).ReadOnly = value;
		public static void SetDisplayName<F>(PXCache cache, string name) where F : IBqlField => cache.UI(null, typeof(F).Name).DisplayName = name;
		public static void SetError<F>(PXCache cache, object row, string error) where F : IBqlField => SetMessage(cache, row, typeof(F).Name, error, PXErrorLevel.Error);
		public static void SetWarning<F>(PXCache cache, object row, string warning) where F : IBqlField => SetMessage(cache, row, typeof(F).Name, warning, PXErrorLevel.Warning);
		static void SetMessage(PXCache cache, object row, string field, string text, PXErrorLevel level)
		{
			var s = cache.UI(row, field);
			s.Error = text;
			s.ErrorLevel = text == null ? PXErrorLevel.Undefined : level;
		}
		public static string GetError<F>(PXCache cache, object row) where F : IBqlField => cache.GetStateExt(row, typeof(F).Name).Error;
	}
	public class PXUIEnabledAttribute : PXEventSubscriberAttribute { public PXUIEnabledAttribute(Type where) { Where = where; } public Type Where { get; } }

	public class PXSelectorAttribute : PXEventSubscriberAttribute
	{
		/// <summary>
		/// The field columns passed after the search are dropped in this stub; the framework uses
		/// them as the columns of the lookup.
		/// </summary>
		public PXSelectorAttribute(Type search, params Type[] fields) { Search = search; }
		public Type Search { get; }
		public Type DescriptionField { get; set; }
		public Type SubstituteKey { get; set; }
		public bool DirtyRead { get; set; }

		/// <summary>The records the lookup offers for the row.</summary>
		public static List<object> SelectAll<F>(PXCache cache, object row) where F : IBqlField => cache.SelectorRows(typeof(F).Name, row);
	}

	public class PXStringListAttribute : PXEventSubscriberAttribute
	{
		public PXStringListAttribute(string[] values, string[] labels) { Values = values; Labels = labels; }
		internal string[] Values, Labels;
		/// <summary>
		/// In this stub the row argument is ignored, and the new list replaces the list for every
		/// row of the cache. The framework can set a list for a single row.
		/// </summary>
		public static void SetList<F>(PXCache cache, object row, string[] values, string[] labels) where F : IBqlField
		{
			foreach (var a in cache.Field(typeof(F).Name).Attributes.OfType<PXStringListAttribute>()) { a.Values = values; a.Labels = labels; }
		}
	}
	public class PXIntListAttribute : PXEventSubscriberAttribute
	{
		public PXIntListAttribute(int[] values, string[] labels) { Values = values; Labels = labels; }
		public PXIntListAttribute(string list)
		{
			var pairs = list.Split(',').Select(p => p.Split(';')).ToArray();
			Values = pairs.Select(p => int.Parse(p[0])).ToArray();
			Labels = pairs.Select(p => p[1]).ToArray();
		}
		internal int[] Values; internal string[] Labels;
	}

	// Markers
	public class PXMergeAttributesAttribute : Attribute { }
	public class PXRemoveBaseAttributeAttribute : Attribute { public PXRemoveBaseAttributeAttribute(Type attribute) { Attribute = attribute; } public Type Attribute { get; } }
	[AttributeUsage(AttributeTargets.Class)] public class PXCacheNameAttribute : Attribute { public PXCacheNameAttribute(string name) { Name = name; } public string Name { get; } }
	[AttributeUsage(AttributeTargets.Class)] public class PXProjectionAttribute : Attribute { public PXProjectionAttribute(Type select) { Select = select; } public Type Select { get; } public bool Persistent { get; set; } }
	public class PXHiddenAttribute : Attribute { }
	public class PXVirtualAttribute : Attribute { }
	public class PXVirtualDACAttribute : Attribute { }
	public class PXFilterableAttribute : Attribute { }
	public class PXOverrideAttribute : Attribute { }
	public class PXInternalUseOnlyAttribute : Attribute { }
	public class InjectDependencyAttribute : Attribute { }
	public class PXButtonAttribute : Attribute
	{
		public PXConfirmationType ConfirmationType { get; set; }
		public string ConfirmationMessage { get; set; }
		public bool CommitChanges { get; set; }
	}
}

namespace PX.Data.ReferentialIntegrity.Attributes
{
	public class PXForeignReferenceAttribute : PXEventSubscriberAttribute { public PXForeignReferenceAttribute(Type key) { Key = key; } public Type Key { get; } }
	public class PXReferentialIntegrityCheckAttribute : PXEventSubscriberAttribute { }
}

namespace PX.Common
{
	/// <summary>
	/// The prefix is discarded in this stub; the framework uses it when the marked class's messages
	/// are localized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)] public class PXLocalizableAttribute : Attribute { public PXLocalizableAttribute(string prefix) { } }
}

namespace PX.CS
{
	// The plug-in's extension files name PXForeignReference without importing its namespace; they see PX.CS.
	public class PXForeignReferenceAttribute : PX.Data.ReferentialIntegrity.Attributes.PXForeignReferenceAttribute { public PXForeignReferenceAttribute(Type key) : base(key) { } }
}
