using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;


namespace DarkQuestSilverlight
{
	public class TemplateMonster
	{
		List<XmlData> Roots = new List<XmlData>();

		public TemplateMonster()
		{
		}

		/// <summary>
		/// Searches the roots in load order and returns the first depth-first node matching both
		/// Type and the "Id" value. The roots themselves are never tested. Returns null when
		/// nothing matches.
		/// </summary>
		public XmlData FindTemplate(string type, string id)
		{
			for (int s=0; s < Roots.Count; s++)
			{
				XmlData result = RecursiveSearch(Roots[s], type, id);
				if (result!=null)
					return result;
			}
			return null;
		}

		public void Load(Stream stream)
		{
			Roots.Add(AppHelpers.LoadXmlDataFromFileContents(stream));
		}

		/// <summary>
		/// Collects every descendant of the given type across all roots, including matches nested
		/// inside other matches.
		/// </summary>
		public List<XmlData> FindAllTypes(string type)
		{
			List<XmlData> nodes = new List<XmlData>();
			for (int s=0; s < Roots.Count; s++)
			{
				RecursiveListSearchMaker(Roots[s], type, nodes);
			}
			return nodes;
		}

		XmlData RecursiveSearch(XmlData template, string type, string id)
		{
			for (int i=0; i < template.Children.Count; i++)
			{
				XmlData node = template.Children[i];
				string found_id = node.GetValue("Id");
				if (node.Type==type && found_id==id)
				{
					return node;
				}
				XmlData result = RecursiveSearch(node, type, id);
				if (result!=null)
					return result;
			}
			return null;
		}
		
		void RecursiveListSearchMaker(XmlData template, string type, List<XmlData> list)
		{
			for (int i=0; i < template.Children.Count; i++)
			{
				XmlData node = template.Children[i];
				if (node.Type==type)
				{
					list.Add(node);
				}
				
				RecursiveListSearchMaker(node, type, list);
			}
		}
		
		public void SetValuesOnObjectFromStringArray(object generalobject, string[] nameValuePair)
		{
			FieldInfo[] fields = generalobject.GetType().GetFields();
			for (int i=1; i < nameValuePair.Length-1; i++)//skip the first because its the type of object we already know, otherwise the last "/>"
			{
				// Splitting on '=' and '"' turns Hp="10" into "Hp" and "10", and Name="" into "Name"
				// alone, an empty value.
				var pairValues = nameValuePair[i].Split(new char[] { '=', '"' }, StringSplitOptions.RemoveEmptyEntries);
				
				foreach(FieldInfo field in fields)
				{
					if (pairValues[0]==field.Name)//match	
					{
						AppHelpers.SetVariableFromField(field, generalobject, pairValues.Length > 1 ? pairValues[1] : string.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Only public fields whose names match a name/value entry are set. If a name appears
		/// twice, the later entry is applied last.
		/// </summary>
		public void SetTemplateValuesOnObject(object generalobject, XmlData template)
		{
			var fields = generalobject.GetType().GetFields();

			foreach (var field in fields)
			{
				for (int i = 0; i < template.NameValues.Count; i++)
				{
					if (template.NameValues[i].Name == field.Name)
					{
						AppHelpers.SetVariableFromField(field, generalobject, template.NameValues[i].Value);
					}
				}
			}
		}
		
		
		
		public AdvancedScript[] CreateNestedScriptFromTemplate(XmlData template)
		{
			var result = new List<AdvancedScript>();
			
			for (int i = 0; i < template.Children.Count; i++)
			{
				XmlData child = template.Children[i];
				// Only direct children of type "Script" become scripts here. Their own Script
				// children are built by the recursive call below.
				if (child.Type == "Script")//Script type
				{
					//Do the same as we did for the parent but for the children script
					AdvancedScript script = new AdvancedScript();
					//Copy the namevalue pairs
					//Convert the Id from the archetype to the enum by name
					script.Id = (AdvancedScriptId)Enum.Parse(typeof(AdvancedScriptId), child.GetValue("Id"), true);
					script.NameValues = child.NameValues.ToArray();
					
					result.Add(script);
					
					List<XmlData> removeThemLater = new List<XmlData>();
					//if this child has children, then we need to add them
					//but we need to removed them from this child archetype since it has other data too.
					List<ScriptVariable> variables = new List<ScriptVariable>();
					for (int j = 0; j < child.Children.Count; j++)
					{
						
						var childnode = child.Children[j];
						if (childnode.Type == "ScriptVariable")
						{
							ScriptVariable variable = new ScriptVariable();
							AppData.Templates.SetTemplateValuesOnObject(variable, childnode);
							variables.Add(variable);
						}
						else if (childnode.Type == "ScriptVariableGroup")
						{
							// Appends the children of the group of this node's Id to this script
							// node. The loop rereads Count, so those nodes are processed in the
							// same pass.
							XmlData group = AppHelpers.FindXmlNodeWithTypeAndId("ScriptVariableGroup", childnode.GetValue("Id"), template.Root);
							for (int g=0; g < group.Children.Count; g++)
							{
								child.Children.Add(group.Children[g]);
							}
							
							removeThemLater.Add(childnode);
						}
						else if (childnode.Type == "Script")
						{
						}
						else
						{
							// Any child that is not a variable, group or script becomes InnerData,
							// so at most one such child is allowed.
							if (script.InnerData != null)
								throw new System.Exception("Can't have more than one inner data");
							
							//set the inner data
							script.InnerData = childnode;
							
						}
					}
					//Remove them
					for (int ii = 0; ii < removeThemLater.Count; ii++)
					{
						// Removal waits until the loop ends so that indexes do not shift during
						// iteration.
						child.Children.Remove(removeThemLater[ii]);
					}
					
					if (variables.Count > 0)
					{
						script.Variables = variables.ToArray();
					}
					script.Subscripts = CreateNestedScriptFromTemplate(child);
				}
			}
			if (result.Count > 0)
				return result.ToArray();
			// Returns null instead of an empty array when there are no scripts, so Subscripts is
			// null for a leaf script.
			return null;
		}

		public void SetTemplateValuesOnObject(object generalobject, string type, string id)
		{
			XmlData template = FindTemplate(type, id);
			SetTemplateValuesOnObject(generalobject, template);
		}
		
		public T CreateGameObjectFromTemplateOnly<T>(string id)
		{
			string typeofobject = AppHelpers.RemoveNamespaceFromString(typeof(T).ToString());
			XmlData template = AppData.Templates.FindTemplate(typeofobject, id);
			if (template!=null)
			{
				// Only checks that the template exists. No values are copied. Returns default(T)
				// when the template is missing.
				return Activator.CreateInstance<T>();
			}
			else
			{
				return default(T);
			}
		}

		public T CreateGameObjectFromTemplate<T>(string id)
		{
			string typeofobject = AppHelpers.RemoveNamespaceFromString(typeof(T).ToString());
			
			return this.CreateGameObjectFromTemplate<T>(typeofobject, id);
		}
		
		public T CreateGameObjectFromTemplate<T>(string typeString, string id)
		{
			XmlData template = AppData.Templates.FindTemplate(typeString, id);
			if (template!=null)
			{
				T gameobject = Activator.CreateInstance<T>();
				AppData.Templates.SetTemplateValuesOnObject(gameobject, template);
				return gameobject;
			}
			else
			{
				return default(T);
			}
		}
		
		public bool IsTemplateIdOfType(string id, string type)
		{
			XmlData template = AppData.Templates.FindTemplate("GameObject", id);
			if (template!=null)
			{
				for (int c = 0; c < template.Children.Count; c++)
				{
					if (template.Children[c].Type == type)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		public GameObject CreateGameObject(string id)
		{
			XmlData template = AppData.Templates.FindTemplate("GameObject", id);
			if (template != null)
			{
				GameObject go = new GameObject();
				AppData.Templates.SetTemplateValuesOnObject(go, template);
				
				for (int c = 0; c < template.Children.Count; c++)
				{
					//From the pass child data, reconstruct the type of component
					//For example <SpriteComponent/> becomes "DarkQuestSilverlight."+"SpriteComponent"
					Type genericComponentType = Type.GetType("DarkQuestSilverlight."+template.Children[c].Type);
					//Now create the object instance of the specified type, for the type
					//we just convert it from string from before, to a generic object type
					var genericComponent = go.AddComponent(genericComponentType);
					//Copy all the values directly to the object, to class instance
					AppData.Templates.SetTemplateValuesOnObject(genericComponent, template.Children[c]);
					
					ScriptComponent script = genericComponent as ScriptComponent;
					if (script!=null)
					{
						// The component keeps the whole child node rather than built scripts.
						script.Scripts = template.Children[c];
					}
					
					ItemComponent itemComponent = genericComponent as ItemComponent;
					if (itemComponent!=null)
					{
						// Fills Attributes slots 0 to 8 from entries named after the matching
						// AttributeId. The first match wins, and missing names leave the slot
						// unchanged.
						for (int i = 0; i < (int)AttributeId.Count; i++)
						{
							for (int n = 0; n < template.Children[c].NameValues.Count; n++)
							{
								if(((AttributeId)i).ToString()==template.Children[c].NameValues[n].Name)
								{
									itemComponent.Attributes[i].Value = int.Parse(template.Children[c].NameValues[n].Value);
									break;
								}
							}
						}
					}
				}
				
				return go;
			}
			return null;
		}
	}
}
