/*
 * Reads every embedded HTML resource under the PrintTmpl.Tmpl prefix once, when constructed, and
 * keys each by its document code. FillDocForPrint parses the chosen template and writes escaped
 * values into div elements whose p attribute matches a field key. For TAB keys it clones template
 * table rows once per data record. Each clone's HTML is collected, a marker div is placed in the
 * document, and the markers are then swapped for the collected rows by plain text replacement. The
 * result is wrapped in a single-cell table classed with the code.
 */
using System.Reflection;
using System.Text;
using HtmlAgilityPack;

namespace CrsWeb.Models.PrintTmpl;

public class PrintTmplMgr : IPrintTmplMgr
{
	private readonly ILogger<PrintTmplMgr> _logger;
	//завантажуємо шаблони для друку 
	private readonly Dictionary<string, string> _tmpls;

	/// <summary>
	/// A resource that fails to load is logged and skipped, so its code later yields the
	/// missing-form message.
	/// </summary>
	public PrintTmplMgr(ILogger<PrintTmplMgr> logger)
	{
		_logger = logger;
			
		_tmpls = new Dictionary<string, string>();

		//витягуємо шаблони з бібліотеки CrsWeb.Models.PrintTmpl.Tmpl.[CODE].1.html
		//завантажуємо список доступних док файлів з ресурсу
		string startName = "CrsWeb.Models.PrintTmpl.Tmpl.";
		// The key is the resource name with the prefix and ".1.html" removed;
		// CrsWeb.Models.PrintTmpl.Tmpl.ABC.1.html becomes ABC. If a derived key repeats, Add
		// throws, the error is logged, and the first template is kept.
		var tmpls = typeof(PrintTmplMgr).Assembly.GetManifestResourceNames()
			.Where(n => n.StartsWith(startName));

		if (tmpls.Any())
		{
			foreach (var tmplName in tmpls)
			{
				try
				{
					using var resource = typeof(PrintTmplMgr).Assembly.GetManifestResourceStream(tmplName);
					using var stream = new MemoryStream();
					resource.CopyTo(stream);
					string html = Encoding.UTF8.GetString(stream.ToArray());
					//отримуємо код документу 
					_tmpls.Add(tmplName.Replace(startName, "").Replace(".1.html", ""), html);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Помилка завантаження шаблону документу.");
				}
			}
		}
	}
		
	//charCode - код за яким отримуємо шаблон документу на друк
	public string FillDocForPrint(string charCode, Dictionary<string, object> printFields)
	{
		// An unknown code returns a plain message string instead of throwing.
		if(!_tmpls.ContainsKey(charCode))
			return "Форма відсутня в системі.";

		var tabsToAdd = new Dictionary<string, StringBuilder>();
		//вчитуємо документ 
		var doc = new HtmlAgilityPack.HtmlDocument();
		doc.LoadHtml(_tmpls[charCode]);

		try
		{
			//запускаємо заповнення в циклі
			foreach(var f in printFields)
			{
				//код різний table(|headers|line) - таблицю можна заповняти по кількох рядках 
				//але заповнити колонку можна через сплинок
				if (f.Key.StartsWith("TAB"))
				{
					// A TAB value that is not a list of dictionaries, or an empty list, is skipped
					// without any change to the document.
					if (f.Value is List<Dictionary<string, object>> rows)
					{
						if (rows.Count > 0)
						{
							//перевіряємо чи таблиця розбита на елементи html
							var rowsXPath = "//tr[@p='template:" + f.Key + "']";
							// The template rows are the tr elements whose p attribute is
							// "template:" followed by the key; with none found, this key is logged
							// and skipped.
							var trs = doc.DocumentNode.SelectNodes(rowsXPath);

							if (trs == null)
							{
								_logger.LogError("Помилка структури printFields шаблону бланка для заповнення.");
								continue;
							}

							// More than two template rows means each record spans several rows;
							// otherwise the first template row is repeated once per record.
							if (trs.Count > 2)
							{
								//таблиця де дані заповнюємо побільно 
								//авторозтяжка таблиці на динамічну кількість рядків з даними
								tabsToAdd.Add(f.Key, new StringBuilder());
								int r = 0;
								foreach (var row in rows)
								{
									int c = 0;
									foreach (var tr in trs)
									{
										if (tr.Attributes["skip"] == null)
										{
											// The clone renames the template marker and any "(?)"
											// to the record index. For TAB1 and record 2, this
											// gives TAB1(2).
											var d = tr.OuterHtml.Replace("template:" + f.Key, f.Key + "(" + r + ")").Replace("(?)", "(" + r + ")");
											var newTr = HtmlAgilityPack.HtmlNode.CreateNode(d);
											newTr.Attributes.Remove("style");

											// Each cloned tr fills at most one cell: the c-th
											// entry of the record. c advances only when a matching
											// div is found. For a record {a, b} and rows t1 with
											// div a and t2 with div b, t1 gets a and t2 gets b.
											if (row.Count > c)
											{
												var dData = row.ElementAt(c);
												// newTr is a standalone node, so this query searches
												// only the cloned row.
												var div = newTr.SelectSingleNode("//div[@p='" + f.Key + "(" + r + ")" + "." + dData.Key + "']");
												if (div != null)
												{
													// Null becomes "-". Other values go through ToString
													// and SecurityElement.Escape, so characters such as
													// < and & become entities.
													div.InnerHtml = dData.Value == null ? "-" : System.Security.SecurityElement.Escape(dData.Value.ToString());
													c++;
												}
											}
											tabsToAdd[f.Key].Append(newTr.OuterHtml);
											// A skip-marked row follows each clone and tags it
											// with the record index.
											tabsToAdd[f.Key].Append("<tr skip=\"1\" class=\"table-row\" p=\"" + f.Key + "(" + r + ")" + "\"></tr>");
										}
									}
										
									r++;
								}
								// Inserts the marker div after the first template row; the
								// template rows themselves remain in the document.
								var divNode = doc.DocumentNode.SelectSingleNode(rowsXPath);
								if (divNode != null)
								{
									//замінюємо дівку на нову дівку 
									divNode.ParentNode.InsertAfter(HtmlAgilityPack.HtmlNode.CreateNode("<div>" + f.Key + "</div>"), divNode);
								}
							}
							else
							{
								//таблиця в яку заповнюємо пакетно весь рядок 
								var tmpNode = doc.DocumentNode.SelectSingleNode(rowsXPath)?.OuterHtml;
								// Without a template row, nothing is collected for this key and no
								// marker is inserted.
								if (tmpNode != null)
								{
									tabsToAdd.Add(f.Key, new StringBuilder());
								
									int r = 0;
									foreach (var row in rows)
									{
										var newTr = HtmlAgilityPack.HtmlNode.CreateNode(tmpNode.Replace("template:" + f.Key, f.Key + "(" + r + ")").Replace("(?)", "(" + r + ")"));
										newTr.Attributes.Remove("style");

										// Every field of the record is written into its matching
										// div in the one cloned row.
										foreach (var dData in row)
										{
											var div = newTr.SelectSingleNode("//div[@p='" + f.Key + "(" + r + ")" + "." + dData.Key + "']");
											if (div != null)
											{
												div.InnerHtml = dData.Value == null ? "-" : System.Security.SecurityElement.Escape(dData.Value.ToString());
											}
										}
										tabsToAdd[f.Key].Append(newTr.OuterHtml);
										tabsToAdd[f.Key].Append("<tr skip=\"1\" class=\"table-row\" p=\"" + f.Key + "(" + r + ")" + "\"></tr>");
										r++;
									}
									var divNode = doc.DocumentNode.SelectSingleNode(rowsXPath);
									if (divNode != null)
									{
										//замінюємо дівку на нову дівку 
										divNode.ParentNode.InsertAfter(HtmlAgilityPack.HtmlNode.CreateNode("<div>" + f.Key + "</div>"), divNode);
									}
								}
							}
						}
					}
				}
				else
				{
					//код data
					var div = doc.DocumentNode.SelectSingleNode("//div[@p='" + f.Key + "']");
					// Only the first div with a matching p gets the value; keys with no div are
					// ignored.
					if (div != null)
					{
						div.InnerHtml = f.Value == null ? "-" : System.Security.SecurityElement.Escape(f.Value.ToString());
					}
				}
					
			}
		}
		catch (Exception ex)
		{
			// An exception ends the whole fill loop. Later fields stay unfilled, but the partly
			// filled HTML is still returned.
			_logger.LogError(ex, "Помилка. Дія заповення документу данними на друк [1].");
		}
			
		//заповнення тегів 
		var html = doc.DocumentNode.OuterHtml;

		try 
		{
			//TAB 
			foreach (var t in tabsToAdd)
			{
				// This is text replacement, so the marker must serialize exactly as a bare div
				// containing the key.
				html = html.Replace("<div>" + t.Key + "</div>", t.Value.ToString());
			}
		}
		catch(Exception ex)
		{
			_logger.LogError(ex, "Помилка. Дія заповення документу данними на друк [2].");
		}
			
		//загортаємо в таблицю - для збереження розмітки тегів 
		return
			$@"<table class=""pageDoc {charCode}"" border=""0"" cellspacing=""0"" cellpadding=""0"">
			        <tbody>
			            <tr>
			                <td>{html}</td>
			            </tr>
			        </tbody>
			    </table>";
	}
}
