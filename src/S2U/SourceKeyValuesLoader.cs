using System.Collections.Generic;
using System.IO;
using System.Text;

namespace S2U
{
    /// <summary>
    /// Reads KeyValues text ("key" "value" pairs, "key" { ... } blocks, // comments, quoted or bare
    /// tokens) into one peer chain in file order. Each entry inside a block links back to that block
    /// through its sub-key link; blocks are marked isSubkey; top-level entries have no sub-key link.
    /// </summary>
    public static class SourceKeyValuesLoader
    {
        /// <summary>The first entry of the file on disk at this path, or null.</summary>
        public static KeyValues Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            return Load(File.ReadAllBytes(path));
        }

        /// <summary>The first entry of the text, or null when it holds none.</summary>
        public static KeyValues Load(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            List<(string text, bool quoted)> tokens = Tokenize(Encoding.UTF8.GetString(bytes));
            // A quoted brace is a value, never a block.
            bool Brace(int j, string brace) => j < tokens.Count && !tokens[j].quoted && tokens[j].text == brace;
            KeyValues first = null, last = null;
            Stack<KeyValues> blocks = new Stack<KeyValues>();

            for (int i = 0; i < tokens.Count; i++)
            {
                if (Brace(i, "}"))
                {
                    if (blocks.Count > 0)
                    {
                        blocks.Pop();
                    }
                    continue;
                }

                if (Brace(i, "{"))
                {
                    continue;
                }

                string token = tokens[i].text;
                KeyValues entry;
                if (Brace(i + 1, "{"))
                {
                    entry = new KeyValues(token, null);
                    entry.isSubkey = true;
                    i++;
                }
                else if (i + 1 == tokens.Count || Brace(i + 1, "}"))
                {
                    // A key with no value at the end of a block or the file is dropped.
                    continue;
                }
                else
                {
                    entry = new KeyValues(token, tokens[i + 1].text);
                    i++;
                }

                if (blocks.Count > 0)
                {
                    entry.SetSubkey(blocks.Peek());
                }

                if (last == null)
                {
                    first = entry;
                }
                else
                {
                    last.SetNextKey(entry);
                }

                last = entry;
                if (entry.isSubkey)
                {
                    blocks.Push(entry);
                }
            }

            return first;
        }

        /// <summary>Platform conditions such as [$WIN32] that follow a value or a block name.</summary>
        static bool IsConditional(string token)
        {
            return token.Length > 2 && token[0] == '[' && token[token.Length - 1] == ']';
        }

        // Quoted tokens keep everything up to the closing quote (\" and \\ escapes are read);
        // bare tokens end at white space, a quote or a brace; bare platform conditions are left
        // out. Each token says whether it was quoted.
        static List<(string text, bool quoted)> Tokenize(string text)
        {
            List<(string text, bool quoted)> tokens = new List<(string text, bool quoted)>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c) || c == '\uFEFF')
                {
                    i++;
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    while (i < text.Length && text[i] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == '{' || c == '}')
                {
                    tokens.Add((c.ToString(), false));
                    i++;
                }
                else if (c == '"')
                {
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < text.Length && text[i] != '"')
                    {
                        if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == '"' || text[i + 1] == '\\'))
                        {
                            i++;
                        }
                        sb.Append(text[i]);
                        i++;
                    }
                    i++;
                    tokens.Add((sb.ToString(), true));
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '"' && text[i] != '{' && text[i] != '}')
                    {
                        i++;
                    }
                    string bare = text.Substring(start, i - start);
                    if (!IsConditional(bare))
                    {
                        tokens.Add((bare, false));
                    }
                }
            }

            return tokens;
        }
    }
}
