/*
 * Moves values between objects by matching public member names through reflection. Init copies
 * same-named fields and properties from another object onto this one. BindData and the
 * BindEditData overloads that take the data first write member values as text into labels or
 * textboxes named prefix plus member name. The BindEditData overloads that take the panel first
 * read textbox text back into the object. The panel is only searched, never reassigned, even
 * though it is passed by ref.
 */
using System;
using System.Reflection;
using EVENTS;

namespace IXNOTOR
{
	public class CData
	{	
		public CData ()
		{
		}
		
		/// <summary>
		/// Fields only match fields, and properties only match properties, of the same name; source
		/// members with no counterpart are skipped. A type mismatch or a property without a setter
		/// makes SetValue throw, and the final cast throws unless this object is a T.
		/// </summary>
		public T Init<TP, T>(TP classdata)
		{
			Type typeM = classdata.GetType();
			Type type = this.GetType();
			
			foreach (FieldInfo fi in typeM.GetFields()) {
				FieldInfo field = type.GetField(fi.Name);
				if (field == null)
					continue;
				field.SetValue(this, fi.GetValue(classdata));
			}
			
			foreach (PropertyInfo fi in typeM.GetProperties()) {
				PropertyInfo prop = type.GetProperty(fi.Name);
				if (prop == null)
					continue;
				prop.SetValue(this, fi.GetValue(classdata, null), null);
			}
			return (T) (object) this;
		}

		public static void BindData<TP>(TP classdata, ref dfPanel panel)
		{
			BindData<TP>(classdata, ref panel, "Bind_");
		}

		/// <summary>
		/// Each member is looked up first as a plain label, then as a rich-text label. A field
		/// value is read even when neither control exists, while a property getter runs only once a
		/// matching control is found.
		/// </summary>
		public static void BindData<TP>(TP classdata, ref dfPanel panel, string prefix)
		{
			Type type = classdata.GetType();

			foreach (FieldInfo fi in type.GetFields()) {
				object value = fi.GetValue(classdata);
				dfLabel label = panel.Find<dfLabel>(prefix + fi.Name);
				if (label != null) {
					label.Text = (value != null) ? value.ToString() : "";
					continue;
				}
				dfRichTextLabel richLabel = panel.Find<dfRichTextLabel>(prefix + fi.Name);
				if (richLabel != null)
					richLabel.Text = (value != null) ? value.ToString() : "";
			}

			foreach (PropertyInfo pi in type.GetProperties()) {
				dfLabel label = panel.Find<dfLabel>(prefix + pi.Name);
				if (label != null) {
					object value = pi.GetValue(classdata, null);
					label.Text = (value != null) ? value.ToString() : "";
					continue;
				}
				dfRichTextLabel richLabel = panel.Find<dfRichTextLabel>(prefix + pi.Name);
				if (richLabel != null) {
					object value = pi.GetValue(classdata, null);
					richLabel.Text = (value != null) ? value.ToString() : "";
				}
			}
		}

		public static void BindEditData<TP>(TP classdata, ref dfPanel panel)
		{
			BindEditData<TP>(classdata, ref panel, "BindEdit_");
		}

		public static void BindEditData<TP>(TP classdata, ref dfPanel panel, string prefix)
		{
			Type type = classdata.GetType();

			foreach (FieldInfo fi in type.GetFields()) {
				dfTextbox textbox = panel.Find<dfTextbox>(prefix + fi.Name);
				// A null value shows as "", as in BindData.
				if (textbox != null)
					textbox.Text = Convert.ToString(fi.GetValue(classdata));
			}

			foreach (PropertyInfo pi in type.GetProperties()) {
				dfTextbox textbox = panel.Find<dfTextbox>(prefix + pi.Name);
				if (textbox != null)
					textbox.Text = Convert.ToString(pi.GetValue(classdata, null));
			}
		}

		/// <summary>
		/// Conversion follows Convert.ChangeType, so "12" fills an int field but "abc" throws a
		/// FormatException. An enum name not defined in the type makes Enum.Parse throw.
		/// </summary>
		public static void SetFieldValue(FieldInfo field, object targetObj, object value)
		{
			object converted;
			// DBNull is treated as null. Enum fields take a member name (or its number) as the
			// textbox shows it.
			if (value == null || value == DBNull.Value) {
				converted = null;
			} else {
				Type fieldType = field.FieldType;
				if (fieldType.IsEnum)
					converted = Enum.Parse(fieldType, value.ToString());
				else
					converted = Convert.ChangeType(value, fieldType);
			}
			field.SetValue(targetObj, converted);
		}

		public static void BindEditData<TP>(ref dfPanel panel, TP classdata)
		{
			BindEditData<TP>(ref panel, classdata, "BindEdit_");
		}

		/// <summary>
		/// With the panel first, the direction reverses and textbox text is written into the
		/// object. Fields go through SetFieldValue for conversion, but properties receive the raw
		/// string, so a non-string property makes SetValue throw.
		/// </summary>
		public static void BindEditData<TP>(ref dfPanel panel, TP classdata, string prefix)
		{
			Type type = classdata.GetType();

			foreach (FieldInfo fi in type.GetFields()) {
				dfTextbox textbox = panel.Find<dfTextbox>(prefix + fi.Name);
				if (textbox != null)
					SetFieldValue(fi, classdata, textbox.Text);
			}

			foreach (PropertyInfo pi in type.GetProperties()) {
				dfTextbox textbox = panel.Find<dfTextbox>(prefix + pi.Name);
				if (textbox != null)
					pi.SetValue(classdata, textbox.Text, null);
			}
		}
    }
}
