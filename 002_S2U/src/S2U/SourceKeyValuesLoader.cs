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

            List<bool> quoted = new List<bool>();
            List<string> tokens = Tokenize(Encoding.UTF8.GetString(bytes), quoted);
            KeyValues first = null, last = null;
            Stack<KeyValues> blocks = new Stack<KeyValues>();

            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i];
                if (token == "}" && !quoted[i])
                {
                    if (blocks.Count > 0)
                    {
                        blocks.Pop();
                    }
                    continue;
                }

                if (token == "{" && !quoted[i])
                {
                    continue;
                }

                string next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                bool nextBrace = next != null && !quoted[i + 1] && (next == "{" || next == "}");
                KeyValues entry;
                if (nextBrace && next == "{")
                {
                    entry = new KeyValues(token, null);
                    entry.isSubkey = true;
                    i++;
                }
                else if (next == null || nextBrace)
                {
                    // A key with no value at the end of a block or the file is dropped.
                    continue;
                }
                else
                {
                    entry = new KeyValues(token, next);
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
        // out. Each token's entry in quoted tells whether it was quoted, so a quoted brace is
        // never taken for a block.
        static List<string> Tokenize(string text, List<bool> quoted)
        {
            List<string> tokens = new List<string>();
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
                    tokens.Add(c.ToString());
                    quoted.Add(false);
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
                    tokens.Add(sb.ToString());
                    quoted.Add(true);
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
                        tokens.Add(bare);
                        quoted.Add(false);
                    }
                }
            }

            return tokens;
        }
    }
}
