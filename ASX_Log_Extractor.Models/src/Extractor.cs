/*
 * Builds a text report of device settings: a timestamped contact header from LogHeader, then a
 * description and reply for each command listed for the chosen family in an XML parameter file.
 * GenerateLogReport gets the entries from QueryDeviceParams, sends each command through the series
 * object and blocks for its reply, then writes every line to the given path or to one picked in a
 * save dialog. If the file is missing or cannot be loaded, nothing is written.
 */
using Talrenix.Mirario;
using CommandSet = Talrenix.Mirario.CommandSet;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Data = Talrenix.XML.XElementExtensionMethods.XElementExtensionMethods;

namespace ASX_Log_Extractor.Models
{
	internal class Extractor
	{
		private const string COMPANYNAME = "Company Name: ";
		private const string TEL_NUM = "Telephone Number: ";
		private const string ATTN = "Attn: ";
		private const string ATTN_NUM = "Attn (Telephone Number): ";
		private const string DEVICE_PARAMS = "DeviceParams";
		private const string COMMAND = "Cmd";
		private const string FAMILY = "Family";
		private const string ASX_FAMILY_TYPE = "7x00";
		private const string CONFIG_COMMAND = "ConfigCommand";
		private const string DESCRIPTION = "Description";
		private const string NO_DEFINITION = "No Definition";
		private const string CARRIAGE_RETURN = "\r";
		private const string CARRIAGERETURN_PLUS_LINEFEED = "\r\n";
		private string FamilyType;
		private ASX_7000 _7x00Series;
		private XDocument xdoc;
		private string DeviceParamFilePath;
		private bool DeviceParamFileExists { get; set; }
		/// <summary>
		/// Fixed when the instance is created, not when the report is saved; hh gives a 12-hour
		/// hour with no AM/PM marker.
		/// </summary>
		public string defaultFileName = string.Format("Log-{0:yyyy-MM-dd_hh-mm}.txt", DateTime.Now);
		Regex error = new Regex("Error:\\d+ .*", RegexOptions.IgnoreCase);

		public Extractor(object seriesType, string path)
		{
			// Throws InvalidCastException if seriesType is not an ASX_7000.
			_7x00Series = (ASX_7000)seriesType;
			DeviceParamFilePath = path;
			// Checked only here, so a file created or removed later is not noticed.
			DeviceParamFileExists = File.Exists(DeviceParamFilePath);
		}

		public void GenerateLogReport(bool filePathKnown = false, string filePath = null, bool Is7x00 = true)
		{
			string _queryResponse = string.Empty;

			List<string> data = new List<string>();

			data.AddRange(new List<string>()
			{
				DateTime.Now.ToString(),
				"-------------------------Contact Information-----------------------------\r\n",
				COMPANYNAME + LogHeader.Company.CompanyName,
				TEL_NUM + LogHeader.Company.CompanyNumber,
				ATTN + LogHeader.Attention.AttentionTo,
				ATTN_NUM + LogHeader.Attention.AttentionNumer,
				"\r\n-------------------------------------------------------------------------\r\n"
			});

			// False selects 5x0; the string must equal a Family element's text exactly.
			FamilyType = Is7x00 ? ASX_FAMILY_TYPE : "5x0";
			List<DeviceParamItemData> queryResults = QueryDeviceParams(FamilyType);

			if (queryResults != null)
			{
				try
				{
					foreach (DeviceParamItemData paramItemData in queryResults)
					{
						// Only the failure placeholder from QueryDeviceParams has a null
						// DeviceParam; its message is written as a plain line and no command is
						// sent.
						if (paramItemData.DeviceParam == null && paramItemData.Response != null)
						{
							data.Add(paramItemData.Response);
							continue;
						}

						data.Add(!string.IsNullOrWhiteSpace(paramItemData.ParamDesc) ? paramItemData.ParamDesc : NO_DEFINITION);

						List<object> vals = new List<object>();

						CommandSet.CustomCommand cc = new CommandSet.CustomCommand(paramItemData.DeviceParam, vals);

						_7x00Series.SendCommandAndBlock(cc, out _queryResponse);

						_7x00Series.messenger = null;

						// Gives each reply line a CRLF ending in the file, e.g. A\rB becomes
						// A\r\nB.
						_queryResponse = _queryResponse.Replace(CARRIAGE_RETURN, CARRIAGERETURN_PLUS_LINEFEED);

						paramItemData.Response = _queryResponse;

						data.Add(_queryResponse);
					}
				}
				catch (NullReferenceException NR_ex)
				{
					throw NR_ex;
				}

				// With filePathKnown, filePath is used as given; otherwise the user picks a file
				// in a dialog.
				if (filePathKnown)
				{
					File.WriteAllLines(filePath, data);
				}
				else { WriteLogFile(data); }
			}
		}

		private List<DeviceParamItemData> QueryDeviceParams(string familyType)
		{
			if (DeviceParamFileExists)
			{
				try
				{
					// A load failure, such as malformed XML, returns null just like a missing
					// file.
					xdoc = XDocument.Load(DeviceParamFilePath);
				}
				catch { return null; }
			}
			else { return null; }

			var ItemList = new List<DeviceParamItemData>();

			try
			{
				// Walks DeviceParams > Cmd > Family; each Family whose text matches yields one
				// item from the Cmd's ConfigCommand and Description attributes, so a Cmd listing
				// the same family twice appears twice.
				var deviceParams = xdoc.Descendants(DEVICE_PARAMS).SelectMany(items => items.Descendants(COMMAND), (items, item) => new { items, item })
					.SelectMany(e => e.item.Descendants(FAMILY), (e, famType) => new { e, famType })
					.Where(e => e.famType.Value == familyType)
					.Select(e => new
					{
						command = Data.AttributeValueNull(e.e.item, CONFIG_COMMAND),
						description = Data.AttributeValueNull(e.e.item, DESCRIPTION)
					});

				foreach (var param in deviceParams)
				{
					ItemList.Add(new DeviceParamItemData(param.command, param.description));
				}
			}

			catch
			{
				// A failure while reading entries appends one message-only item after any already
				// added.
				DeviceParamItemData data = new DeviceParamItemData()
				{
					Response = Properties.Resources.STR_Extractor_FailedToQuery
				};
				ItemList.Add(data);
			}

			return ItemList;
		}

		private void WriteLogFile(List<string> logData)
		{
			SaveFileDialog sfd = new SaveFileDialog()
			{
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
				FileName = defaultFileName
			};

			// Cancel gives false or null, and both skip writing.
			if (sfd.ShowDialog().GetValueOrDefault())
			{
				try
				{
					File.WriteAllLines(sfd.FileName, logData);
				}

				catch (IOException ex)
				{
					// Keeps the original as the inner exception; other exception types pass
					// through unchanged.
					throw new IOException(Properties.Resources.STR_Extractor_CouldNotBuild, ex);
				}
			}
		}
	}
	
}
