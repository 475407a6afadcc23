using System;
using System.Reflection;

namespace Norrivio.Chargers.BackendCommon
{
	public static class TranslationExtension
	{
		/// <summary>
		/// Returns the text of the first Translation attribute that names lang or names no language
		/// at all. Otherwise it returns the constant's name, which also covers values with no
		/// matching field.
		/// </summary>
		public static string GetTranslation(this Enum value, LanguageEnum lang)
		{
			//Получаем тип enum
			Type type = value.GetType();
			//Имя константы перечисления
			string name = value.ToString();
			//Получаем информацию класса FieldInfo, которая содержит информацию об указанном поле (константе)
			FieldInfo fieldInfo = type.GetRuntimeField(name);
			//Если такая константа найдена
			if (fieldInfo != null)
			{
				//Получаем массив атрибутов с типом Translation
				Translation[] attribs = fieldInfo.GetCustomAttributes(typeof(Translation), false) as Translation[];
				//Если атрибуты найдены
				if (attribs != null)
				{
					//Перебираем найденные атрибуты
					foreach (Translation attr in attribs)
					{
						//Если текущий атрибут настроен на "текущий" язык
						//или
						//если текущий атрибут настроен на "любой" язык,
						//то получаем текст
						if ((attr.Lang != null && attr.Lang == lang) || attr.Lang == null)
						{
							// A language-neutral attribute met first wins over a language-specific
							// one.
							return attr.Text;
						}
					}
				}
			}
			return name;
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class Translation: Attribute
	{
		public Translation(LanguageEnum lang, string text)
		{
			Lang = lang;
			Text = text;
		}

		public Translation(string text)
		{
			Lang = null;
			Text = text;
		}

		public LanguageEnum? Lang { get; private set; }
		public string Text { get; private set; }
	}
}
