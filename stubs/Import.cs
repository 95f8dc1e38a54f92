// Stand-in for the ERP framework's import of exported records (no registry serves the
// framework). It reads a plain XML form: <relations main-table="T"/> then <row> elements whose
// attributes are field values; the first row is the main record, the others name their table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PX.Data;
using PX.DbServices.Model.ImportExport;

namespace PX.DbServices.Model.ImportExport
{
	public enum RecordImportMode { RecordDuplication, RecordUpdate }
	public class InvalidImportOperationException : Exception
	{
		public InvalidImportOperationException(string table) : base("Unknown table " + table) { TableName = table; }
		public string TableName { get; }
	}
	public class ImportResult { public int Rows { get; set; } }
}

namespace PX.DbServices
{
	public static class PXImportExport
	{
		/// <summary>
		/// Writes the file's records to the store over rows with the same keys (the main record's
		/// stored children are replaced). Identity rows get new numbers and the fields that refer
		/// to them (PXDBChildIdentity) follow.
		/// </summary>
		public static bool ImportEntitiesFromXml(this PXGraph graph, byte[] data, RecordImportMode mode, out ImportResult result)
		{
			var doc = XDocument.Load(new MemoryStream(data));
			var main = doc.Descendants("relations").First().Attribute("main-table").Value;
			var rows = doc.Descendants("row").Select((r, i) => (Table: FindTable(i == 0 ? main : (string)r.Attribute("table")), Row: r)).ToList();
			var ids = new Dictionary<Type, Dictionary<string, int>>();
			var records = new List<object>();
			foreach (var (table, x) in rows.OrderBy(r => Identity(r.Table) == null))
			{
				var info = Dac.Of(table);
				var rec = Activator.CreateInstance(table);
				foreach (var a in x.Attributes())
				{
					var f = info.Field(a.Name.LocalName);
					var t = f == null ? null : Nullable.GetUnderlyingType(f.Prop.PropertyType) ?? f.Prop.PropertyType;
					if (f != null) f.Set(rec, t == typeof(Guid) ? Guid.Parse(a.Value) : Convert.ChangeType(a.Value, t, System.Globalization.CultureInfo.InvariantCulture));
				}
				var id = Identity(table);
				if (id != null)
				{
					if (!ids.ContainsKey(table)) ids[table] = new Dictionary<string, int>();
					int next = PXDatabase.NextIdentity();
					ids[table][Bql.Normalize(id.Get(rec))] = next;
					id.Set(rec, next);
				}
				foreach (var f in info.Fields)
					foreach (var c in f.Attributes.OfType<PXDBChildIdentityAttribute>())
						if (f.Get(rec) != null && ids.TryGetValue(Dac.Table(c.Identity), out var map) && map.TryGetValue(Bql.Normalize(f.Get(rec)), out var newId))
							f.Set(rec, newId);
				records.Add(rec);
			}
			graph.IsImport = true;
			try
			{
				var head = records.First(r => r.GetType() == rows[0].Table);
				foreach (var (child, where) in Dac.Children(head.GetType()).Where(c => records.Any(r => r.GetType() == c.Child)))
					PXDatabase.Rows(child).RemoveAll(r => Dac.IsChild(graph, where, child, r, head));
				foreach (var rec in records)
				{
					var stored = PXDatabase.Rows(rec.GetType());
					stored.RemoveAll(r => Dac.Key(r) == Dac.Key(rec));
					stored.Add(rec);
				}
			}
			finally { graph.IsImport = false; }
			result = new ImportResult { Rows = records.Count };
			return true;
		}

		static DacField Identity(Type table) => Dac.Of(table).Fields.FirstOrDefault(f => f.Attributes.OfType<PXDBIdentityAttribute>().Any());

		static Type FindTable(string name) => Dac.AllTypes().FirstOrDefault(t => t.Name == name && typeof(IBqlTable).IsAssignableFrom(t))
			?? throw new InvalidImportOperationException(name);
	}
}
