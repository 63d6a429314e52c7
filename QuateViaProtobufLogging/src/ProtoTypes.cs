/*
 * Defines the protobuf-net contracts for two kinds of per-player data. The logging types nest an
 * archive, then one mini log per level, then its trials. The analysis types hold a player's
 * totals: times, per-module times, per-item knowledge, distractor statistics and dimension
 * adaptation snapshots. ProtoMiniLog derives its time and score totals from its own trials.
 * ProtoModuleTime converts implicitly to and from long, so module times can be stored and read as
 * plain numbers.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuateVia.Protobuf.Logging {
	[ProtoContract] public class ProtoMiniLogArchive {
		[ProtoMember(1, IsRequired = true)]  public long playerID;
		[ProtoMember(2, IsRequired = false), DefaultValue(null)] public List<ProtoMiniLog> miniLogs = new List<ProtoMiniLog>();
	}

	[ProtoContract] public class ProtoMiniLog {
		[ProtoMember(1, IsRequired = true)] public string levelName = null;
		[ProtoMember(2, IsRequired = true)] public long startDate = 0;
		[ProtoMember(3, IsRequired = false), DefaultValue(null)] public List<ProtoMiniLogTrial> trials = new List<ProtoMiniLogTrial>();
		[ProtoMember(4, IsRequired = false)] public float levelTime = 0;
		
		/// <summary>
		/// Adds up trialTime only for trials under 60, so any trial of 60 or more is left out. A
		/// null or empty list gives 0. For example, trials of 12, 75 and 30 give 42.
		/// </summary>
		public float GetTotalTrialTime() {
			float f = 0;
			if (trials != null) {
				for (int i=0; i<trials.Count; i++) {
					float t = trials[i].trialTime;
					if (t < 60) {
						f += trials[i].trialTime;
					}
				}
			}
			return f;
		}
		
		/// <summary>
		/// Filters on trialTime rather than trialSelectableTime, so this sum skips the same trials
		/// as GetTotalTrialTime. A trial with trialTime 70 adds no selectable time, however small
		/// its own selectable time is.
		/// </summary>
		public float GetTotalTrialSelectableTime() {
			float f = 0;
			if (trials != null) {
				for (int i=0; i<trials.Count; i++) {
					float t = trials[i].trialTime;
					if (t < 60) {
						f += trials[i].trialSelectableTime;
					}
				}
			}
			return f;
		}
		
		/// <summary>
		/// A levelTime of 0 or below, including the default when optional field 4 is absent, falls
		/// back to the trial sum. That sum excludes trials of 60 or more.
		/// </summary>
		public float GetLevelTime() {
			if (levelTime <= 0) {
				return GetTotalTrialTime();
			}
			return levelTime;
		}
		
		/// <summary>
		/// Unlike the time sums, this count applies no 60 limit: every trial flagged correct is
		/// counted, whatever its time.
		/// </summary>
		public int GetCorrectTrialCount() {
			int i = 0;
			if (trials != null) {
				for (int n=0; n<trials.Count; n++) {
					if (trials[n].answerWasCorrect) {
						i++;
					}
				}
			}
			return i;
		}
	}

	[ProtoContract] public class ProtoMiniLogTrial {
		[ProtoMember(1, IsRequired = true)] public string target;
		[ProtoMember(2, IsRequired = false), DefaultValue(null)] public string answer;
		[ProtoMember(3, IsRequired = true)] public bool answerWasCorrect;
		[ProtoMember(4, IsRequired = true)] public float trialTime;
		[ProtoMember(5, IsRequired = true)] public float trialSelectableTime;
		[ProtoMember(6, IsRequired = true)] public float pauseTime;
	}
} // -- namespace Logging

namespace QuateVia.Protobuf.Analysis {
	[ProtoContract] public class ProtoAnalysisData {
		[ProtoMember(1, IsRequired = true)]  public long playerID;
		[ProtoMember(2, IsRequired = false)] public long totalTrialTime;
		[ProtoMember(3, IsRequired = false)] public long totalLevelTime;
		[ProtoMember(4, IsRequired = false)] public long totalGameTime;
		/// <summary>
		/// Fields are matched on the wire by tag number, not by declaration order, so this 10 is
		/// valid here. Existing tag numbers must not be changed or reused, or saved data will read
		/// into the wrong fields.
		/// </summary>
		[ProtoMember(10, IsRequired = false)] public long totalTrialSelectableTime;
		
		/// <summary>
		/// Values are ProtoModuleTime structs, so a long can be assigned to an entry through the
		/// implicit conversion.
		/// </summary>
		[ProtoMember(5, IsRequired = false), DefaultValue(null)] 
		public Dictionary<string, ProtoModuleTime> moduleTimes = new Dictionary<string, ProtoModuleTime>();
		
		[ProtoMember(6, IsRequired = false), DefaultValue(null)] 
		public Dictionary<string, ProtoItemKnowledge> itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
		
		[ProtoMember(7, IsRequired = false), DefaultValue(null)] 
		public Dictionary<string, ProtoItemDistractorKnowledge> itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();

		[ProtoMember(8, IsRequired = false), DefaultValue(null)] 
		public List<ProtoDimensionAdaptationState> dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>();
		
		[ProtoMember(9, IsRequired = false), DefaultValue(null), Obsolete("No longer supposed to be used with ProtoAnalysisData!")] 
		public List<Logging.ProtoMiniLog> miniLogs = new List<Logging.ProtoMiniLog>();
	}

	[ProtoContract] public class ProtoItemKnowledge {
		[ProtoMember(1, IsRequired = true)] public string itemName;
		[ProtoMember(2, IsRequired = false), DefaultValue(0)] public float itemKnowledge;
		[ProtoMember(3, IsRequired = false), DefaultValue(0)] public int shownCount;
		[ProtoMember(4, IsRequired = false), DefaultValue(0)] public int distractorsCount;
		[ProtoMember(5, IsRequired = false), DefaultValue(0)] public long learnedTimeStamp;

		public ProtoItemKnowledge() { }
		public ProtoItemKnowledge(string itemName) {
			this.itemName = itemName;
		}
	}

	[ProtoContract] public class ProtoDistractorData {
		[ProtoMember(1, IsRequired = false), DefaultValue(0)] public int timesWronglySelected;
		[ProtoMember(2, IsRequired = false), DefaultValue(0)] public int timesAppearedInAllTrials;
		[ProtoMember(3, IsRequired = false), DefaultValue(0)] public int timesAppearedInCorrectTrial;
	}

	[ProtoContract] public class ProtoKnowledgeData : System.IComparable {
		[ProtoMember(1, IsRequired = true)] public string itemName;
		[ProtoMember(2, IsRequired = true)] public float knowledgePercent;

		/// <summary>
		/// Orders by knowledgePercent alone, ascending. Both arguments must be non-null, since
		/// their fields are read directly.
		/// </summary>
		public static int Compare(ProtoKnowledgeData o1, ProtoKnowledgeData o2) {
			return o1.knowledgePercent.CompareTo(o2.knowledgePercent);
		}

		/// <summary>
		/// Returns -1 for null or for any object whose exact runtime type is not
		/// ProtoKnowledgeData, including subclasses, so those sort before this instance.
		/// </summary>
		public int CompareTo(System.Object obj) {
			if (obj == null || obj.GetType() != typeof(ProtoKnowledgeData))
				return -1;
			return Compare(this, (ProtoKnowledgeData) obj);
		}
	}

	[ProtoContract] public class ProtoItemDistractorKnowledge {
		[ProtoMember(1, IsRequired = true)] 
		public string itemName;
		[ProtoMember(2, IsRequired = false), DefaultValue(0)] 
		public int timesAppearedAsTarget;
		[ProtoMember(3, IsRequired = false), DefaultValue(0)] 
		public int timesCorrectAsTarget;
		[ProtoMember(4, IsRequired = false), DefaultValue(0)] 
		public int timesAppearedAsDistractorInAllTrials;
		[ProtoMember(5, IsRequired = false), DefaultValue(0)] 
		public int timesWronglySelectedAsDistractor;
		[ProtoMember(6, IsRequired = false), DefaultValue(0)] 
		public int timesAppearedAsDistractorInCorrectTrial;
		
		[ProtoMember(7, IsRequired = false), DefaultValue(null)] 
		public Dictionary<string, ProtoDistractorData> distractorData = new Dictionary<string, ProtoDistractorData>();

		public ProtoItemDistractorKnowledge() {}
		public ProtoItemDistractorKnowledge(string itemName) {
			this.itemName = itemName;
		}

		/// <summary>
		/// True if the item has appeared as a target or as a distractor, or has any per-distractor
		/// entry. The correct-as-target and wrongly-selected counts are not consulted.
		/// </summary>
		public virtual bool HasData() {
			return timesAppearedAsTarget != 0 || 
				timesAppearedAsDistractorInAllTrials != 0 ||
				distractorData.Count > 0;
		}
	}

	[ProtoContract] public class ProtoDimensionAdaptationState {
		[ProtoMember(1, IsRequired = true)] public long date;
		[ProtoMember(2, IsRequired = true)] public long totalPlayTime;
		[ProtoMember(3, IsRequired = true)] public short[] dimensions;
	}

	/// <summary>
	/// As a struct, a copy read from a dictionary must be written back for a change to stick.
	/// </summary>
	[ProtoContract] public struct ProtoModuleTime {
		[ProtoMember(1, IsRequired = false), DefaultValue(null)] public string moduleName;
		[ProtoMember(2, IsRequired = true)] public long totalModuleTime;

		/// <summary>
		/// moduleName is set to null, so values built from a bare long carry no name.
		/// </summary>
		public ProtoModuleTime(long time) {
			this.moduleName = null;
			this.totalModuleTime = time;
		}

		/// <summary>
		/// Lets a long be stored directly; for example, moduleTimes["a"] = 120 stores
		/// totalModuleTime 120 with a null name.
		/// </summary>
		public static implicit operator ProtoModuleTime(long t) {
			return new ProtoModuleTime(t);
		}

		/// <summary>
		/// Reading back as a long returns only totalModuleTime and drops moduleName.
		/// </summary>
		public static implicit operator long(ProtoModuleTime t) {
			return t.totalModuleTime;
		}
	}
} // -- namespace Analysis
