/*
 * Validates a stream of EDI segments against a loaded definition tree by tracking the current
 * position as a slash-separated path string. Load must run first: it flattens the tree through
 * BuildCache and PathCleanup into a list of path strings (m_xPath) and a map from each path to its
 * segment definition (m_hashRel). For each incoming segment, Goto gathers candidate paths whose
 * last step contains the segment name and picks one reachable from the current position, trying
 * children first and then ancestors. It then updates per-loop repeat counters and runs element,
 * sub-element, script, length, blank, format and value checks, adding all findings to the caller's
 * info list.
 */
using System;
using System.IO;
using System.Collections;
using bradato.parser;

namespace bradato.validation
{
	public class viIteratorPath
	{
		/// <summary>
		/// Scratch stack used only while BuildCache walks the definition tree; it holds the path of
		/// enclosing loops plus any mandatory siblings already passed.
		/// </summary>
		Stack				m_stcPath;
		/// <summary>
		/// Shared table handed to every script call; a script can leave a "MESSAGE" entry that is
		/// appended to its failure report.
		/// </summary>
		Hashtable			m_tabGlobal;
		bool				m_showDebugInfo = false;
		viDefinitions		m_defs = null;
		/// <summary>
		/// Every path string built by PathCleanup, in definition order; SearchForCandidates scans
		/// it on each segment.
		/// </summary>
		ArrayList			m_xPath = new ArrayList();
		/// <summary>
		/// Maps a full path string, qualifiers included, to the segment definition at its end; if
		/// two definitions produce the same string, the later one wins.
		/// </summary>
		Hashtable			m_hashRel = new Hashtable();
		/// <summary>
		/// Maps each segment definition to the list of its direct child segment definitions, which
		/// may be empty.
		/// </summary>
		Hashtable			m_hashLoops = new Hashtable();
		/// <summary>
		/// Repeat counters for the current transaction, emptied at each ST or UNH and checked at
		/// each SE or UNT.
		/// </summary>
		ArrayList			m_arrRepeatBuckets = new ArrayList();
		/// <summary>
		/// Path of the last matched segment; "/" means nothing has been matched yet.
		/// </summary>
		string				m_currentTag = "/";
		string				m_previousTag = "/";
		/// <summary>
		/// Maps each segment definition to the list of path items leading to it.
		/// </summary>
		Hashtable			m_hashPath = new Hashtable();
		/// <summary>
		/// Maps each walked definition node to the mandatory child segments recorded by
		/// AddMandatory.
		/// </summary>
		Hashtable			m_hashMand = new Hashtable();
		viScriptEngine		m_scriptEngine = new viScriptEngine();
		viBasicValidator	m_basicValidator = null;

		public viIteratorPath()
		{
		}
		public bool ShowDebugInfo
		{
			get {return m_showDebugInfo;}
			set {m_showDebugInfo = value;}
		}
/*---------------------------------------------------------------------------*/
// 	This method navigates to current position on the iterator path tree.
	public bool Goto(viSegment segm, viInfoList infoList, viEventSink eventSink)
	{
		// Returns false when no definition matches the segment, and otherwise the result of
		// ProcessSegment; m_currentTag moves only when ChooseCandidate finds a match.
		bool retVal = false;

		m_previousTag = m_currentTag;

		if(m_basicValidator != null)
			m_basicValidator.Validate(segm, infoList);

		ArrayList arrCandidates = SearchForCandidates(segm, infoList, eventSink);
		viSegmentDef objSegmentDef;
		if(m_showDebugInfo)
			eventSink.OnLog("Current location: [" + m_currentTag + "] got segment ["
							+ segm.Name + "]", segm);
		objSegmentDef = ChooseCandidate(segm, arrCandidates, infoList, eventSink);
		if(objSegmentDef == null)
		{
			infoList.AddError("Segment is in data but not defined in validation schema", segm);
			return false;
		}
		if(m_showDebugInfo)
			eventSink.OnLog("Matched new location: [" + m_currentTag + "]", segm);

		if(objSegmentDef != null)
		{
			// A new transaction header starts a fresh set of repeat counters.
			if(segm.Name == "ST" || segm.Name == "UNH")
				m_arrRepeatBuckets.Clear();

			// Repeats are checked before the trailer itself is counted, so the trailer's own
			// bucket is not yet part of that check.
			if(segm.Name == "SE" || segm.Name == "UNT")
				CheckRepeats(infoList);

			CountRepeats(segm, objSegmentDef);

			retVal = ProcessSegment(segm, objSegmentDef, infoList, eventSink);
		}

		return retVal;
	}
	/// <summary>
	/// Finds the newest bucket with this definition's Id and increments it, or starts a new one at
	/// 1. If the definition has child segments, a zero-count bucket is added for each, so a
	/// mandatory child that never shows up still fails its minimum. Because the search runs from
	/// the end, each new pass through a loop counts against the buckets it just created. For
	/// example, a second N1 loop pass adds new N3 buckets at 0, and later N3 segments raise those
	/// instead of the first pass's buckets.
	/// </summary>
	public void CountRepeats(viSegment segm, viSegmentDef objSegm)
	{
		bool found = false;
		for(int i=m_arrRepeatBuckets.Count - 1 ; i > -1 ; i--)
		{
			viRepeatBucket bucket = (viRepeatBucket)m_arrRepeatBuckets[i];
			if(bucket.Id == objSegm.Id)
			{
				found = true;
				bucket.Increment();
				break;
			}
		}
		if(!found)
		{
			m_arrRepeatBuckets.Add(new viRepeatBucket(segm, objSegm, 1));
		}

		if(m_hashLoops.ContainsKey(objSegm))
		{
			ArrayList arrSegLoop = (ArrayList)m_hashLoops[objSegm];
			foreach(viSegmentDef segLoopDef in arrSegLoop)
			{
				m_arrRepeatBuckets.Add(new viRepeatBucket(segm, segLoopDef, 0));
			}
		}
	}
	/// <summary>
	/// Every bucket can report both a too-many and a too-few error; each error is tagged with the
	/// segment that opened the bucket.
	/// </summary>
	public void CheckRepeats(viInfoList infoList)
	{
		foreach(viRepeatBucket bucket in m_arrRepeatBuckets)
		{
			if(!bucket.IsMaxRepeatMet())
			{
				infoList.AddError("Segment [" + bucket.SegmentName
								+ "] repeated [" + bucket.CurrentRepeat
								+ "] allowed maximum [" + bucket.MaxRepeat + "]", 
								bucket.Segment, viInfoItem.SegmentExceedsMaxUse);
			}
			if(!bucket.IsMinRepeatMet())
			{
				infoList.AddError("Segment [" + bucket.SegmentName
								+ "] repeated [" + bucket.CurrentRepeat
								+ "] allowed minimum [" + bucket.MinRepeat + "]", 
								bucket.Segment, viInfoItem.MandatorySegmentMissing);
			}
		}
	}				

/*---------------------------------------------------------------------------*/

	public void PostCheck(viSegment segm, viInfoList infoList)
	{
		// Runs the built-in validator's final pass only when Load selected one for X12 or EDIFACT.
		if(m_basicValidator != null)
			m_basicValidator.PostCheck(segm, infoList);
	}
		/// <summary>
		/// Does nothing when the definition has no script name. Only a script result equal to
		/// boolean false counts as failure, and it is reported only when errors are not suppressed.
		/// A script that fails to load throws unless errors are suppressed.
		/// </summary>
		public void CheckScript(viObjectDef objDef, string inputData, viInfoList infoList, viSegment segm)
		{
			if(objDef.ScriptName != null && objDef.ScriptName.Length > 0)
			{
				viScriptDef	  objScriptDef;
				objScriptDef = m_defs.FindScript(objDef.ScriptName);
				if(m_scriptEngine.Load(objScriptDef.Name, objScriptDef.Code))
				{
					if(Equals(m_scriptEngine.Call(objScriptDef.Name, inputData, 
						m_defs.Message.SuppressScriptErrors, m_tabGlobal), false)
						&& m_defs.Message.SuppressScriptErrors == false)
					{
						string		strScriptMessage = "";
						if(m_tabGlobal.ContainsKey("MESSAGE"))
							strScriptMessage = (string)m_tabGlobal["MESSAGE"];
						string  strMessage = String.Format("Script validation failed for [{0}] script [{1}] {2}",
							objDef.ToString(), objDef.ScriptName, strScriptMessage);
						infoList.AddError(strMessage, segm);
					}

				}
				else
				if(m_defs.Message.SuppressScriptErrors == false)
					throw viExceptionCtor.Create(viExceptionType.ScriptLoadFailed);
			}
		}
		/// <summary>
		/// Works the same way as CheckScript, but runs the segment's post script after all its
		/// elements have been checked.
		/// </summary>
		public void CheckPostScript(viSegmentDef segmDef, string inputData, viInfoList infoList, viSegment segm)
		{
			if(segmDef.PostScriptName != null && segmDef.PostScriptName.Length > 0)
			{
				viScriptDef objScriptDef;
				objScriptDef = m_defs.FindScript(segmDef.PostScriptName);
				if(m_scriptEngine.Load(objScriptDef.Name, objScriptDef.Code))
				{
					if(Equals(m_scriptEngine.Call(objScriptDef.Name, inputData, 
						m_defs.Message.SuppressScriptErrors, m_tabGlobal), false)
						&& m_defs.Message.SuppressScriptErrors == false)
					{
						string		strScriptMessage = "";
						if(m_tabGlobal.ContainsKey("MESSAGE"))
							strScriptMessage = (string)m_tabGlobal["MESSAGE"];
						string  strMessage = String.Format("Script validation failed for [{0}] script [{1}] {2}",
							segmDef.ToString(), segmDef.PostScriptName, strScriptMessage);
						infoList.AddError(strMessage, segm);
					}

				}
				else
				if(m_defs.Message.SuppressScriptErrors == false)
					throw viExceptionCtor.Create(viExceptionType.ScriptLoadFailed);
			}
		}
		/// <summary>
		/// Checked only for fixed-length definitions; a definition of length 3 given "AB" reports
		/// expected 3 and actual 2.
		/// </summary>
		public void CheckLength(viBaseElementDef objDef, string inputData, viInfoList infoList, viSegment segm)
		{
			if(objDef.FixedLength == true)
				if(objDef.Length != inputData.Length)
					infoList.AddError("Length validation failed for [" + objDef.ToString() + "] Expected length ["
										+ objDef.Length + "] actual [" 
										+ inputData.Length + "]",  segm);
		}
		/// <summary>
		/// A null or empty value is an error only when the definition forbids blanks.
		/// </summary>
		public void CheckBlank(viBaseElementDef objDef, string inputData, viInfoList infoList, viSegment segm)
		{
			if(objDef.AllowBlank == false)
				if(inputData == null || inputData.Length == 0)
					infoList.AddError("Input data is blank for [" + objDef.ToString() + "]",
										segm);
		}
		/// <summary>
		/// Called with the count of items actually present, so every mandatory element definition
		/// from that index onward is reported as missing. Example: with 2 elements present and a
		/// mandatory third, the third is reported.
		/// </summary>
		public void CheckMandatory(int index, viObjectDef objParent, viInfoList infoList, viSegment segm)
		{
			viBaseElementDef objBaseDef;
			for(int i = index ; i < objParent.Count ; i++)
			{
				viObjectDef objMandatory = (viObjectDef)objParent[i];
				if(objMandatory is viBaseElementDef)
				{
					objBaseDef = (viBaseElementDef)objParent[i];
					if(objBaseDef.Mandatory == true)
						infoList.AddError("Mandatory item is missing [" 
										  + objBaseDef.ToString() + "]", 
										  segm);
				}
			}
		}
		/// <summary>
		/// A format type not handled below leaves matched as true, so no error is added.
		/// </summary>
		public void CheckFormat(viBaseElementDef objDef, string inputData, viInfoList infoList, viSegment segm)
		{
			bool				matched = true;
			switch(objDef.FormatType)
			{
				case viFormatType.None:
				{
					return;
				}
				case viFormatType.Integer:
				{
					matched = viFormatUtil.CheckInteger(inputData, objDef.Format);
					break;
				}
				case viFormatType.Numeric:
				{
					matched = viFormatUtil.CheckNumeric(inputData, objDef.Format);
					break;
				}
				case viFormatType.RegularExpression:
				{
					matched = viFormatUtil.CheckRegex(inputData, objDef.Format);
					break;
				}
				case viFormatType.DateTime:
				{
					matched = viFormatUtil.CheckDateTime(inputData, objDef.Format);
					break;
				}
			}
			if(matched == false)
				infoList.AddError("Format for item [" + objDef.Name + "] did not match input data [" + inputData + "]",
									segm);
		}
		/// <summary>
		/// Empty input skips both lists. Lists are split on commas and compared exactly, so a list
		/// of "A,B" rejects "a" and "A ". A disallowed value listed twice is reported twice.
		/// </summary>
		public void CheckValues(viBaseElementDef objDef, string inputData, viInfoList infoList, viSegment segm)
		{
			string[]		arrValues;
			bool			matched;
			if(inputData == null || inputData.Length == 0)
				return;
			string strInput = inputData;
			string strValues = objDef.AllowedValues;
			if(strValues != null && strValues.Length > 0)
			{
				matched = false;
				arrValues = strValues.Split(',');
				foreach(string strValue in arrValues)
				{
					if(strInput == strValue)
						matched = true;
				}
				if(matched == false)
					infoList.AddError("Allowed values for the item [" + objDef.Name
											+ "] did not match input data [" 
											+ strInput + "]",
											segm);
			}
			strValues = objDef.DisallowedValues;
			if(strValues != null && strValues.Length > 0)
			{
				arrValues = strValues.Split(',');
				foreach(string strValue in arrValues)
				{
					if(strInput == strValue)
					{
						infoList.AddError("Disallowed value for the item [" + objDef.Name
											+ "] matched input data [" 
											+ strInput + "]",
											segm);
					}
				}
			}
		}
		/// <summary>
		/// Segment elements are paired with definition children by position. A non-element child at
		/// that position is skipped but still uses up the index, and input beyond the definition
		/// only gives a warning. The segment script runs before the elements and the post script
		/// after them. Mandatory checking then starts at the count of elements seen.
		/// </summary>
		bool ProcessSegment(viSegment segm, viSegmentDef objSegm,
								viInfoList infoList, viEventSink eventSink)
		{
			CheckScript(objSegm, segm.Data, infoList, segm);
			bool			retVal = true;
			int				idx = 0;
			viObjectDef		objDef;
			viElementDef	objElemDef;
			foreach(viEDIElement elem in segm)
			{
				if(idx < objSegm.Count)
				{
					objDef = objSegm[idx];
					if(objDef is viElementDef)
					{
						objElemDef = (viElementDef)objDef;
						if(ProcessElement(segm, elem, objElemDef, infoList) == false)
							retVal = false;
					}
				}
				else
					infoList.AddWarning("There are more elements in input than is defined in definitions", segm);
				idx++;
			}
			CheckPostScript(objSegm, segm.Data, infoList, segm);
			CheckMandatory(idx, objSegm, infoList, segm);
			return retVal;
		}
		/// <summary>
		/// Runs the same five checks on the whole element and then on each sub-element, pairing
		/// sub-elements with definition children by position and reporting mandatory sub-elements
		/// that are absent. Extra sub-elements produce a warning except in ISA and UNA segments.
		/// </summary>
		bool ProcessElement(viSegment segm, viEDIElement elem, viElementDef objElem, viInfoList infoList)
		{
			CheckScript(objElem, elem.Data, infoList, segm);
			CheckLength(objElem, elem.Data, infoList, segm);
			CheckBlank(objElem, elem.Data, infoList, segm);
			CheckFormat(objElem, elem.Data, infoList, segm);
			CheckValues(objElem, elem.Data, infoList, segm);
			int				idx = 0;
			viObjectDef		objDef;
			viSubElementDef	objSubElemDef;
			foreach(string subElem in elem)
			{
				if(idx < objElem.Count)
				{
					objDef = objElem[idx];
					// Every child of an element definition is cast to viSubElementDef, so the
					// element's children must all be of that type.
					objSubElemDef = (viSubElementDef)objDef;
					CheckScript(objSubElemDef, subElem, infoList, segm);
					CheckLength(objSubElemDef, subElem, infoList, segm);
					CheckBlank(objSubElemDef, subElem, infoList, segm);
					CheckFormat(objSubElemDef, subElem, infoList, segm);
					CheckValues(objSubElemDef, subElem, infoList, segm);
				}
				else
				{
					if(segm.Name != "ISA" && segm.Name != "UNA")
						infoList.AddWarning("There are more subelements in input than is defined in definitions", segm);
				}
				idx++;
			}
			CheckMandatory(idx, objElem, infoList, segm);
			return true;
		}


/*---------------------------------------------------------------------------*/

		viSegmentDef CheckQualifiers(viSegment segm, string tag,
										viInfoList infoList, viEventSink eventSink)
		{
			// The candidate path must be a key of m_hashRel, which holds every path built by
			// PathCleanup.
			viSegmentDef objSegm = (viSegmentDef)m_hashRel[tag];
			bool given = true;
			if(m_showDebugInfo)
				eventSink.OnLog("Try to match qualifiers to: [" + objSegm.Name + "]", segm);

			// The definition child index is used as the segment element index. Each element with
			// qualifiers must have its input value equal to one of its comma-separated entries,
			// and a segment too short to reach that element fails the match.
			for(int i=0 ; i < objSegm.Count ; i++)
			{
				viObjectDef obj = objSegm[i];
				if(obj is viElementDef)
				{
					viElementDef element = (viElementDef)obj;
					if(element.Qualifiers != null && element.Qualifiers.Length > 0)
					{
						if(i < segm.Count)
						{
							bool		elementMatched = false;
							string[]	arrQualifiers;
							arrQualifiers = element.Qualifiers.Split(',');
							foreach(string strQual in arrQualifiers)
							{
								if(strQual == segm[i])
								{
									elementMatched = true;
									break;
								}
							}
							if(elementMatched == false)
								given = false;
						}
						else
							given = false;
					}
				}
			}
			if(given == true)
			{
				if(m_showDebugInfo)
					eventSink.OnLog("Matched qualifiers to: [" + objSegm.Name + "]", segm);
				return objSegm;
			}
			else
			{
				if(m_showDebugInfo)
					eventSink.OnLog("Did not match qualifiers to: [" + segm.Name + "]", segm);
				return null;
			}
		}

		/// <summary>
		/// Strips a "|..." qualifier suffix only from the last path step: "/ST/N1|BT" becomes
		/// "/ST/N1", while "/ST|X/N1" is unchanged.
		/// </summary>
		string DropQualifiers(string tag)
		{
			if(tag != null)
			{
				int idx = tag.LastIndexOf("/");
				if(idx > -1)
				{
					if(tag.IndexOf("|", idx) > -1)
					{
						int qualIdx = tag.IndexOf("|", idx);
						tag = tag.Substring(0, qualIdx);
					}
				}
			}
			return tag;
		}
		/// <summary>
		/// Returns the first candidate whose qualifier-free path equals the current path plus the
		/// segment name and whose qualifiers match. m_currentTag becomes that candidate, qualifiers
		/// included. If nothing matches, the current path is shortened one step at a time and tried
		/// again.
		/// </summary>
		viSegmentDef ChooseCandidate(viSegment segm, ArrayList arrCandidates,
									viInfoList infoList, viEventSink eventSink)
		{
			int					i;
			string				strTag;
			string				strQualTag;
			string				strCandidate;
			viSegmentDef		objRetVal;

			//first step, try to find match without step back
			for(i=0 ; i < arrCandidates.Count ; i++)
			{
				strTag = (string)arrCandidates[i];
				strCandidate = strTag;
				//drop qualifier specification
				strTag = DropQualifiers(strTag);

				if(m_currentTag == "/")
					strQualTag = "/" + segm.Name;
				else
					strQualTag = m_currentTag + "/" + segm.Name;
				
				if(strTag == strQualTag)
				{
					objRetVal = CheckQualifiers(segm, strCandidate, infoList, eventSink);
					if(objRetVal != null)
					{
						m_currentTag = strCandidate;//set new current tag
						return objRetVal;
					}
				}
			}
			//Exhausted without the match, now let's try with step back
			string strStepBackCurrent = m_currentTag;
			//step hierarchy back and try to match
			while((strStepBackCurrent = StepBackPath(strStepBackCurrent)) != null)
			{
				for(i=0 ; i < arrCandidates.Count ; i++)
				{
					strTag = (string)arrCandidates[i];
					strCandidate = strTag;
					//drop qualifier specification
					strTag = DropQualifiers(strTag);

					if(strStepBackCurrent.Length < 2)
						strQualTag = "/" + segm.Name;
					else
						strQualTag = strStepBackCurrent + "/" + segm.Name;
					if(strTag == strQualTag)
					{
						objRetVal = CheckQualifiers(segm, strCandidate, infoList, eventSink);
						if(objRetVal != null)
						{
							m_currentTag = strCandidate;//set new current tag
							return objRetVal;
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Removes the last step: "/ST/N1" gives "/ST", "/ST" gives "", and "" gives null, which
		/// ends the caller's loop.
		/// </summary>
		string StepBackPath(string tag)
		{
			int idx = tag.LastIndexOf("/");
			if(idx < 0)
				return null;
			return tag.Substring(0, idx);
		}
		/// <summary>
		/// Counts slashes, which is the number of steps: "/ST/N1" gives 2.
		/// </summary>
		int CalcPathLength(string tag)
		{
			int length = 0;
			for(int i=0 ; i < tag.Length ; i++)
			{
				if(tag[i] == '/')
					length++;
			}
			return length;
		}
		/// <summary>
		/// This is a loose substring prefilter on the last step. "N1" also matches "/ST/XN1" or
		/// "/N1|BT", so ChooseCandidate still does the exact comparison.
		/// </summary>
		public ArrayList SearchForCandidates(viSegment segm, viInfoList infoList, viEventSink eventSink)
		{
			if(m_showDebugInfo)
				eventSink.OnLog("--------------");
			ArrayList arrRetVal = new ArrayList();
			string strSegm = segm.Name;
			int nPos;

			foreach(string tag in m_xPath)
			{
				nPos = tag.LastIndexOf("/");
                if (tag.IndexOf(strSegm, nPos) > -1)
				{
					if(m_showDebugInfo)
						eventSink.OnLog("Candidates : " + tag);
					arrRetVal.Add(tag);
				}
			}
			return arrRetVal;
		}
		/// <summary>
		/// Must run before Goto, which relies on the caches and the definitions built here. The
		/// built-in validator is set only when default validation is on and the message type is X12
		/// or EDIFACT.
		/// </summary>
		public void Load(viDefinitions defs, Hashtable tabGlobal)
		{
			m_defs = defs;
			m_tabGlobal = tabGlobal;
			m_stcPath = new Stack();
			m_hashPath.Clear();
			m_xPath.Clear();
			m_hashMand.Clear();
			m_hashLoops.Clear();
			BuildCache(defs.Message);
			if(defs.Message.DefaultValidation == true)
			{
				if(defs.Message.MessageType == viMessageType.EDIX12)
					m_basicValidator = new viX12BasicValidator();
				else if(defs.Message.MessageType == viMessageType.EDIFACT)
					m_basicValidator = new viEdifactBasicValidator();
			}
		}
/*---------------------------------------------------------------------------*/
		void BuildCache(viObjectDef mapLoop)
		{
			// A segment definition pushes itself and registers its child list before its children
			// are walked; the matching pop is at the end of this call.
			viSegmentDef objSegm;
			if(mapLoop is viSegmentDef)
			{
				objSegm = (viSegmentDef)mapLoop;
				m_stcPath.Push(new viPathItem(objSegm, false));
				m_hashLoops.Add(mapLoop, new ArrayList());
			}

			m_hashMand.Add(mapLoop, new ArrayList());
			int nMandatoryCount = 0;
			for(int i=0 ; i < mapLoop.Count ; i++)
			{
				viObjectDef childObj = mapLoop[i];
				// Non-segment children are skipped, so element definitions never become path
				// steps.
				if(childObj is viSegmentDef == false)
					continue;// definition must contain segments only
					
				objSegm = (viSegmentDef)childObj;
				if(m_hashLoops.ContainsKey(mapLoop))
				{
					ArrayList arrSegmList = (ArrayList)m_hashLoops[mapLoop];
					arrSegmList.Add(objSegm);
				}
				ArrayList arrPath = new ArrayList();
				// Stack.ToArray lists the top first, so the items are reversed to build a
				// root-first path.
				object[] arrItems = m_stcPath.ToArray();
				for(int arrIdx=arrItems.Length - 1 ; arrIdx > -1 ; arrIdx--)
				{
					arrPath.Add(arrItems[arrIdx]);
				}
				arrPath.Add(new viPathItem(objSegm, false));
				PathCleanup(arrPath);
				m_hashPath.Add(objSegm, arrPath);

				if(objSegm.Mandatory == true)
				{
					nMandatoryCount++;
					// A mandatory segment stays on the stack for its later siblings, so their
					// paths run through it. For example, after mandatory ST, sibling N1 gets
					// "/ST/N1" and is reached as a child of ST. When the recursion below then
					// pushes ST itself, the repeated step is merged by PathCleanup.
					m_stcPath.Push(new viPathItem(objSegm, true));
					AddMandatory(mapLoop, objSegm);
				}

				//descend in the tree with recursion
				BuildCache(childObj);
			}
			// Pops this level's mandatory siblings first, then this definition's own entry, which
			// leaves the stack as it was on entry.
			for(int i=0 ; i < nMandatoryCount ; i++)
				m_stcPath.Pop();//remove mandatory items

			//ascend back from recursion
			if(m_stcPath.Count > 0)
				m_stcPath.Pop();
		}

/*---------------------------------------------------------------------------*/

		void PathCleanup(ArrayList arrPath)
		{
			// Drops adjacent items with the same Id, then joins the FullTag of each remaining item
			// into the path string. The last item's definition is recorded for that string.
			int i;
			viPathItem pi;
			viPathItem pi2;

			for(i=arrPath.Count - 1 ; i > 0 ; i--)
			{
				pi = (viPathItem)arrPath[i];
				pi2 = (viPathItem)arrPath[i-1];
				if(pi.Id == pi2.Id)
					arrPath.RemoveAt(i);
			}

			//create XPath and append it to array
			string		xtag = "";
			viPathItem pm = null;
			for(i=0 ; i < arrPath.Count ; i++)
			{
				pm = (viPathItem)arrPath[i];

				xtag += "/" + pm.FullTag;
			}

			m_xPath.Add(xtag);
			if(!m_hashRel.ContainsKey(xtag))
				m_hashRel.Add(xtag, pm.ObjectDef);
			else
				m_hashRel[xtag] = pm.ObjectDef;
		}
		/// <summary>
		/// Relies on BuildCache having already created the list for mapLoop.
		/// </summary>
		void AddMandatory(viObjectDef mapLoop, viSegmentDef mapObj)
		{
			ArrayList arrMandatory = (ArrayList)m_hashMand[mapLoop];
			arrMandatory.Add(new viPathItem(mapObj, true));
		}
	}
}
