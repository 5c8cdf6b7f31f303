/*
 * Wraps a RawSectionDef for one keyword and resolves inherited settings. Most properties return
 * the raw value when it is non-empty; otherwise they ask SectionDefManager for the parent
 * keyword's SectionDef and read the same property there. The walk repeats until some definition
 * has a value or the keyword reports IsNoKeyword, where strings fall back to the empty string and
 * body types to PlaneText. SectionDefManager registers a NoKeyword entry built from its built-in
 * XML, so values there act as site-wide defaults for any chain that reaches it. Each step needs
 * the parent to be registered, because GetSectionDef throws for an unknown keyword.
 */
namespace MagSiteLib
{
	/// <summary>
	/// SectionDefの概要の説明です。
	/// </summary>
	public class SectionDef
	{
		/// <summary>
		/// Keyword this definition belongs to; its GetParentKeyword drives the inheritance walk.
		/// </summary>
		FullKeyword keyword;
		/// <summary>
		/// Raw stored values; only non-empty ones override the parent.
		/// </summary>
		RawSectionDef def;
		/// <summary>
		/// Example: if this keyword's raw title and its parent's are both empty but the grandparent
		/// holds a title, the grandparent's title is returned. An empty title at a NoKeyword
		/// keyword yields the empty string.
		/// </summary>
		public string Title
		{
			get
			{ 
				if ( def.Title.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";  // エラー
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).Title; 
				}
				return def.Title;
			}
		}
		/// <summary>
		/// The type is inherited together with the text. It is taken from the parent when HeadText,
		/// not the type itself, is empty, so a section with its own head text always uses its own
		/// type.
		/// </summary>
		public EBodyType HeadTextType
		{
			get
			{ 
				if ( def.HeadText.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return EBodyType.PlaneText;
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).HeadTextType; 
				}
				return def.HeadTextType;
			}
		}
		public string HeadText
		{
			get
			{ 
				if ( def.HeadText.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).HeadText; 
				}
				return def.HeadText;
			}
		}
		/// <summary>
		/// Follows the same rule as HeadTextType, keyed on FootText being empty.
		/// </summary>
		public EBodyType FootTextType
		{
			get
			{ 
				if ( def.FootText.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return EBodyType.PlaneText;
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).FootTextType; 
				}
				return def.FootTextType;
			}
		}
		public string FootText
		{
			get
			{ 
				if ( def.FootText.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).FootText; 
				}
				return def.FootText;
			}
		}
		/// <summary>
		/// Inherits like Title: an empty value here means the nearest ancestor with a non-empty
		/// value supplies it.
		/// </summary>
		public string SystemMessageTitle
		{
			get
			{ 
				if ( def.SystemMessageTitle.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).SystemMessageTitle; 
				}
				return def.SystemMessageTitle;
			}
		}
		public string NewContentsTitle
		{
			get
			{ 
				if ( def.NewContentsTitle.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).NewContentsTitle; 
				}
				return def.NewContentsTitle;
			}
		}
		public string TopContentsTitle
		{
			get
			{ 
				if ( def.TopContentsTitle.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).TopContentsTitle; 
				}
				return def.TopContentsTitle;
			}
		}
		public string TopKeywordsTitle
		{
			get
			{ 
				if ( def.TopKeywordsTitle.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).TopKeywordsTitle; 
				}
				return def.TopKeywordsTitle;
			}
		}
		public string ChildKeywordsTitle
		{
			get
			{ 
				if ( def.ChildKeywordsTitle.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).ChildKeywordsTitle; 
				}
				return def.ChildKeywordsTitle;
			}
		}
		public string ContentsListTitle
		{
			get
			{ 
				if ( def.ContentsListTitle.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).ContentsListTitle; 
				}
				return def.ContentsListTitle;
			}
		}
		public string LinkTitle
		{
			get
			{ 
				if ( def.LinkTitle.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).LinkTitle; 
				}
				return def.LinkTitle;
			}
		}
		public string AdminstratorName
		{
			get
			{ 
				if ( def.AdminstratorName.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).AdminstratorName; 
				}
				return def.AdminstratorName;
			}
		}
		public string AdminstratorMailAddress
		{
			get
			{ 
				if ( def.AdminstratorMailAddress.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).AdminstratorMailAddress; 
				}
				return def.AdminstratorMailAddress;
			}
		}
		public string AutoReportMailAddress
		{
			get
			{ 
				if ( def.AutoReportMailAddress.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).AutoReportMailAddress; 
				}
				return def.AutoReportMailAddress;
			}
		}
		public string TitlePictureURI
		{
			get
			{ 
				if ( def.TitlePictureURI.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).TitlePictureURI; 
				}
				return def.TitlePictureURI;
			}
		}
		public string StyleSheetURI
		{
			get
			{ 
				if ( def.StyleSheetURI.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).StyleSheetURI; 
				}
				return def.StyleSheetURI;
			}
		}

		/// <summary>
		/// Inherited like the other strings, so a child section uses its ancestors' mail server
		/// unless it sets its own.
		/// </summary>
		public string SmtpServerHostName
		{
			get
			{ 
				if ( def.SmtpServerHostName.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).SmtpServerHostName; 
				}
				return def.SmtpServerHostName;
			}
		}
		/// <summary>
		/// Not inherited: returns this keyword's own value even when it is empty. SectionDefManager
		/// uses this value to register the keyword with ShortKeywordFinder.
		/// </summary>
		public string ShortKeyword
		{
			get
			{ 
				return def.ShortKeyword; 
			}
		}
		public string PeruAssociateID
		{
			get
			{ 
				if ( def.PeruAssociateID.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).PeruAssociateID; 
				}
				return def.PeruAssociateID;
			}
		}
		public string GoogleAdSenseID
		{
			get
			{ 
				if ( def.GoogleAdSenseID.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).GoogleAdSenseID; 
				}
				return def.GoogleAdSenseID;
			}
		}
		public string GoogleAdSenseSlot
		{
			get
			{ 
				if ( def.GoogleAdSenseSlot.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).GoogleAdSenseSlot; 
				}
				return def.GoogleAdSenseSlot;
			}
		}
		public string GamerTag
		{
			get
			{ 
				if ( def.GamerTag.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).GamerTag; 
				}
				return def.GamerTag;
			}
		}
		public string GoogleMapsKey
		{
			get
			{ 
				if ( def.GoogleMapsKey.Length == 0 ) 
				{ 
					if ( keyword.IsNoKeyword() )
					{
						return "";
					}
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).GoogleMapsKey; 
				}
				return def.GoogleMapsKey;
			}
		}

		/// <summary>
		/// Tests requestedID with Authorization.TestAccessPermission against each ID listed in this
		/// definition, and if none passes, repeats the test on the parent's definition. IDs granted
		/// on any ancestor therefore also apply here. Unlike the properties, a non-empty list does
		/// not stop the walk; the search ends with false only at a NoKeyword keyword.
		/// </summary>
		public bool IsGeneralAuthrizationID(string requestedID)
		{
			foreach ( string oneOfGeneralAuthrizationIDs in def.GeneralAuthrizationIDs )
			{
				if ( Authorization.TestAccessPermission(requestedID, oneOfGeneralAuthrizationIDs) )
				{
					return true;
				}
			}
			if ( keyword.IsNoKeyword() )
			{
				return false;
			}
			return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).IsGeneralAuthrizationID(requestedID);
		}

		/// <summary>
		/// Saves only what the RawSectionDef holds; values inherited from parents are not written.
		/// </summary>
		public void Update()
		{
			def.Update();
		}

		/// <summary>
		/// Returns the same RawSectionDef instance this object reads from, so edits made through it
		/// are seen here without inheritance applied.
		/// </summary>
		public RawSectionDef GetRawSectionDef()
		{
			return def;
		}


		/// <summary>
		/// Builds the definition from an XML string, as SectionDefManager does for the NoKeyword
		/// defaults.
		/// </summary>
		public SectionDef(string xmlDocument, FullKeyword keyword)
		{
			this.keyword = keyword;
			def	 = new RawSectionDef(xmlDocument,keyword);
		}

		/// <summary>
		/// Used by SectionDefManager.AddKeyword for every keyword loaded from a file and for the
		/// root entry.
		/// </summary>
		public SectionDef(FullKeyword keyword)
		{
			this.keyword = keyword;
			def	 = new RawSectionDef(keyword);
		}
	}
}
