/*
 * Turns achievement progress into text and back: each entry is code, progressSeparator, progress,
 * and entries are joined by achSeparator with none trailing. SerializeAll and SerializePairs build
 * the text through the SerializeAch overloads, while DeserializeAll splits it and DeserializeLines
 * parses each line with DeserializeAch into a dictionary. Every step is virtual, so a subclass can
 * change one format and the others still call it.
 */
using System.Collections.Generic;

namespace Calvabex {

[System.Serializable]
public class AchSerializer {
    public char progressSeparator;
    public char achSeparator;


    public AchSerializer(char progressSeparator=':', char achSeparator='\n')
    {
        this.progressSeparator = progressSeparator;
        this.achSeparator = achSeparator;
			}

			public virtual string SerializeAch(IAchievement ach) {
				return ach.Code + progressSeparator + ach.Progress;
			}
			public virtual string SerializeAch(KeyValuePair<string,int> data) {
				return data.Key + progressSeparator + data.Value;
			}
			public virtual KeyValuePair<string,int> DeserializeAch(string serializedAch) {
				// LastIndexOf lets a code contain the separator: "a:b: 3" gives name "a:b" and
				// progress 3. int.Parse throws on a non-number.
				int separator = serializedAch.LastIndexOf(progressSeparator);
				if (separator < 0) throw new System.FormatException(
					string.Format("No progress separator ({0}) found in: {1}",
						progressSeparator, serializedAch));
				string name = serializedAch.Substring(0, separator).Trim();
				int progress = int.Parse(serializedAch.Substring(separator+1).Trim());
				return new KeyValuePair<string,int>(name, progress);
			}

			public virtual string SerializeAll(IEnumerable<IAchievement> achs, bool includeDerivatives=false) {
				var s = new System.Text.StringBuilder();
				bool first = true;
				foreach(var ach in achs) {
					// Derivative achievements are skipped unless includeDerivatives is set.
					if(includeDerivatives || !(ach is IDerivativeAchievement)) {
						if(first) {
							first = false;
						} else {
							s.Append(achSeparator);
						}
						s.Append(SerializeAch(ach));
					}
				}
				return s.ToString();
			}
			public virtual string SerializePairs(IEnumerable<KeyValuePair<string,int>> data) {
				var s = new System.Text.StringBuilder();
				bool first = true;
				foreach(var pair in data) {
					if(first) {
						first = false;
					} else {
						s.Append(achSeparator);
					}
					s.Append(SerializeAch(pair));
				}
				return s.ToString();
			}

			public virtual IDictionary<string, int> DeserializeAll(string serialization) {
				// RemoveEmptyEntries drops blank lines such as a trailing separator, but a line of
				// only spaces still reaches DeserializeAch and throws.
				var achLines = serialization.Split(new char[]{achSeparator}, System.StringSplitOptions.RemoveEmptyEntries);
				return DeserializeLines(achLines);
			}
			public virtual IDictionary<string, int> DeserializeLines(string[] lines) {
				IDictionary<string, int> data = new Dictionary<string,int>();
				foreach(var line in lines) {
					var pair = DeserializeAch(line);
					// Add throws if the same code appears twice.
					data.Add(pair);
				}
				return data;
			}
}
}
