/*
 * Gives GameObject components the same name-matching copy and label or textbox binding as CData.
 * In Init, property copies that fail are ignored. BindData fills only plain labels, and no
 * overload reads textboxes back into the object.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace IXNOTOR
{
	public class CDataMono : MonoBehaviour
	{	
		public CDataMono ()
		{
		}
		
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
				// Any exception while copying a property is swallowed, so a matching property that
				// is unsettable or has an incompatible type keeps its old value instead of
				// aborting the copy. Field copies are not protected this way.
				try
				{
					prop.SetValue(this, fi.GetValue(classdata, null), null);
				}
				catch{}
			}
			return (T) (object) this;
		}

		public static void BindData<TP>(TP classdata, ref dfPanel panel)
		{
			BindData<TP>(classdata, ref panel, "Bind_");
		}

		/// <summary>
		/// A member with no label of that name is skipped; rich-text labels are not searched here.
		/// </summary>
		public static void BindData<TP>(TP classdata, ref dfPanel panel, string prefix)
		{
			Type type = classdata.GetType();

			foreach (FieldInfo fi in type.GetFields()) {
				dfLabel label = panel.Find<dfLabel>(prefix + fi.Name);
				if (label != null) {
					object value = fi.GetValue(classdata);
					label.Text = (value != null) ? value.ToString() : "";
				}
			}

			foreach (PropertyInfo pi in type.GetProperties()) {
				dfLabel label = panel.Find<dfLabel>(prefix + pi.Name);
				if (label != null) {
					object value = pi.GetValue(classdata, null);
					label.Text = (value != null) ? value.ToString() : "";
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
				if (textbox != null)
					textbox.Text = Convert.ToString(fi.GetValue(classdata));
			}

			foreach (PropertyInfo pi in type.GetProperties()) {
				dfTextbox textbox = panel.Find<dfTextbox>(prefix + pi.Name);
				if (textbox != null)
					textbox.Text = Convert.ToString(pi.GetValue(classdata, null));
			}
		}
    }
}
