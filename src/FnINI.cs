using System;
using System.Collections.Generic;
using System.IO;

namespace AutoImportSvc
{
    /// <summary>
    /// Reads and writes INI files in managed code. Section and key names match in any letter case,
    /// as in Windows. A file that can't be found counts as empty, since File.Exists does not see
    /// mapped paths under MONO_IOMAP.
    /// </summary>
    public class FnINI
    {
        public string ReadINI(string arquivo, string secao, string chave)
        {
            List<string> linhas = LeLinhas(arquivo);
            int i = LocalizaChave(linhas, secao, chave, out _);
            return i < 0 ? "" : linhas[i].Substring(linhas[i].IndexOf('=') + 1).Trim();
        }

        public void WriteINI(string arquivo, string secao, string chave, string valor)
        {
            List<string> linhas = LeLinhas(arquivo);
            int i = LocalizaChave(linhas, secao, chave, out int fimSecao);
            if (i >= 0)
                linhas[i] = chave + "=" + valor;
            else if (fimSecao >= 0)
                linhas.Insert(fimSecao, chave + "=" + valor);
            else
            {
                linhas.Add("[" + secao + "]");
                linhas.Add(chave + "=" + valor);
            }
            File.WriteAllLines(arquivo, linhas);
        }

        private static List<string> LeLinhas(string arquivo)
        {
            try
            {
                return new List<string>(File.ReadAllLines(arquivo));
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Returns the line of the key, or -1. fimSecao is the line after the section's last entry,
        /// or -1 when the section is missing.
        /// </summary>
        private static int LocalizaChave(List<string> linhas, string secao, string chave, out int fimSecao)
        {
            fimSecao = -1;
            bool naSecao = false;
            for (int i = 0; i < linhas.Count; i++)
            {
                string linha = linhas[i].Trim();
                if (linha.StartsWith("[") && linha.EndsWith("]"))
                {
                    naSecao = string.Equals(linha.Substring(1, linha.Length - 2).Trim(), secao, StringComparison.OrdinalIgnoreCase);
                    if (naSecao) fimSecao = i + 1;
                }
                else if (naSecao && linha != "")
                {
                    fimSecao = i + 1;
                    int igual = linha.IndexOf('=');
                    if (igual > 0 && string.Equals(linha.Substring(0, igual).Trim(), chave, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }
    }
}
