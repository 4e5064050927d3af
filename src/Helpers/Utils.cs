/*
 * Static helpers for student profile data. They turn school-year ids into display names, either
 * from the d_nomeanoescolar table in the Saga database or from a fixed in-memory map. They also
 * compress repeated year names into counts, look up student names by process number, compute an
 * age from a birth date, and test strings for numeric or bracketed content. The methods stand
 * alone, except that IsNumericAndGreaterThanZero reuses IsNumeric. The two database queries build
 * their IN lists by putting the ids into the SQL text, and are skipped for an empty id list.
 */
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Software = InovarMais.Core.Shared.BdItem;


namespace Caracterizacao.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// Groups equal strings and writes each group once, in the order its first member appears,
        /// and adds the count in brackets when a string occurs more than once. For example, ["5º
        /// ano", "7º ano", "5º ano"] gives "5º ano(2),7º ano". Comparison is exact and
        /// case-sensitive, and empty input gives an empty string.
        /// </summary>
        public static string GetStringAnosAgrupado(IEnumerable<string> anos)
        {
            var query =
                from x in anos
                group x by x into g
                select g;

            var anosString = new List<string>();
            foreach (var x in query)
            {
                var anoString = x.Key;
                var count = x.Count();
                if (count > 1)
                {
                    anoString += "(" + count + ")";
                }

                anosString.Add(anoString);
            }

            return string.Join(",", anosString);
        }


        public static List<string> GetAnosString(IEnumerable<int> idsAnos)
        {
            var result = new List<string>();
            if (idsAnos.Count() == 0)
            {
                return result;
            }
            var anosEscolaresString =
                SQL.Q(Software.Saga, 
                        @"select PK_NomeAnoEscolar, Designacao 
                            from d_nomeanoescolar 
                            where PK_NomeAnoEscolar in ({0}) "
                        .FormatWith(idsAnos.ToCsv()), SQL.EmptyParam)
                    .ToDictionary("PK_NomeAnoEscolar", "Designacao");


            // One entry is added per id, in ascending id order and keeping repeats, so ids {7, 3,
            // 7} give three entries; an id with no matching row gets the empty string passed to
            // Try.
            foreach (var idAno in idsAnos.OrderBy(x => x))
            {
                var anoString = anosEscolaresString.Try(idAno, "");
                result.Add(anoString);
            }

            return result;
        }




        /// <summary>
        /// True only for the empty string itself; null and whitespace-only strings give false,
        /// because List.Contains compares with string equality.
        /// </summary>
        public static bool IsEmpty(this string s)
        {
            return
                new List<string> { "" }
                    .Contains(s);
        }

        /// <summary>
        /// double.TryParse uses the current culture, so "0", negative numbers and text that does
        /// not parse all give false.
        /// </summary>
        public static bool IsNumericAndGreaterThanZero(this string s)
        {
            if (IsNumeric(s))
            {
                double v;
                double.TryParse(s, out v);
                return v > 0;
            }

            return false;
        }

        public static bool IsNumeric(this String value)
        {
            double n = 0;
            return double.TryParse(value, out n);
        }

        public static bool IsInteger(this String value)
        {
            int n = 0;
            return int.TryParse(value, out n);
        }

        /// <summary>
        /// Age in whole years at the moment of the call, using local time. The year difference
        /// drops by one while today's month and day come before the birth month and day. For
        /// example, someone born on day 20 of the current month is still one year short on day 15.
        /// </summary>
        public static int CalculateIdade(DateTime DataNascimento)
        {
            var Idade = DateTime.Now.Year - DataNascimento.Year;
            if (DateTime.Now.Month < DataNascimento.Month || (DateTime.Now.Month == DataNascimento.Month && DateTime.Now.Day < DataNascimento.Day))
                Idade--;

            return Idade;
        }


        private static string[] NomesDadosAluno =
        {
            "Retenções ano",
            "Retenções global",
            "LE(I)",
            "LE(II)",
            "LE(III)",
            "Ensino articulado",
            "Portugues lingua não materna",
            "Sexo",
            "Nacionalidade",
            "Escalão ASE",
            "NEE",
            "Idade 15 Set",
            "Idade 31 Dez"
        };

        private static string[] NomesDadosPais =
        {
            "Nacionalidade mãe",
            "Nacionalidade pai",
            "Parentesco do E. Edu",
            "Sit. Emprego do Pai",
            "Form. Académica do Pai",
            "Sit. Emprego da Mãe",
            "Form. Académica da Mãe",
            "Idade Pai",
            "Idade Mãe"
        };

        private static string[] NomesDadosEE =
        {
            "Parentesco do E. Edu.",
            "Form. Académica do E. Edu.",
            "Sit. Emprego do E. Edu.",
            "Nacionalidade E. Edu.",
            "Idade Encarregado de Educação"
        };



        /// <summary>
        /// Builds a new map on every call, so callers may change it. Labels are not unique (ids 17
        /// and 27 share one, as do 39 to 41), so the map cannot be read backwards from label to id.
        /// </summary>
        public static Dictionary<int, string> HashAnosEscolares()
        {
            return new Dictionary<int, string>()
            {
                [1] = "P3",
                [2] = "P4",
                [3] = "P5",
                [4] = "P6",
                [5] = "1º ano",
                [6] = "2º ano",
                [7] = "3º ano",
                [8] = "4º ano",
                [9] = "5º ano",
                [10] = "6º ano",
                [11] = "7º ano",
                [12] = "8º ano",
                [13] = "9º ano",
                [14] = "10º ano",
                [15] = "11º ano",
                [16] = "12º ano",
                [17] = "P-CIDSE",
                [18] = "CEF 1A - 1",
                [19] = "CEF 1A - 2",
                [20] = "CEF 1B",
                [21] = "CEF 2 - 1",
                [22] = "CEF 2 - 2",
                [23] = "CEF 3",
                [24] = "OP-I",
                [25] = "OP-II",
                [26] = "OP-III",
                [27] = "P-CIDSE",
                [28] = "P-CIDDOV",
                [29] = "P-CIDPP",
                [30] = "P-CIDOCUP",
                [31] = "OP-PROF",
                [32] = "PROFIJ N 1",
                [33] = "PROFIJ N 2 T 2",
                [34] = "PROFIJ N 2 T 2",
                [35] = "PROFIJ N 2 T 3",
                [36] = "PROFIJ N 3",
                [37] = "PROFIJ N 3",
                [38] = "PROFIJ N 3",
                [39] = "Creche",
                [40] = "Creche",
                [41] = "Creche",
                [42] = "CEF 5 - 1",
                [43] = "CEF 5 - 2",
                [44] = "CEF 6",
                [45] = "CFC",
                [46] = "UNECA",
                [47] = "CEF 4",
                [48] = "Voc 2",
                [49] = "Voc 3"
            };
        }


        /// <summary>
        /// Maps each process number in l to the student's name. Numbers with no matching row are
        /// left out of the result rather than mapped to an empty string, and repeats in l collapse
        /// into one entry.
        /// </summary>
        public static Dictionary<int, string> GetAlunos(List<int> l)
        {
            var result = new Dictionary<int, string>();
            if (l.Count == 0)
            {
                return result;
            }

            var sql = ("SELECT NOME, NumeroProcesso FROM I_IdentAluno where NumeroProcesso in({0})").FormatWith(string.Join(",", l));

            foreach (DataRow row in SQL.Q(Software.Saga, sql, SQL.EmptyParam).Rows)
            {
                result[row.Try("NumeroProcesso", 0)] = row.Try("NOME", "");
            }
            return result;
        }


        /// <summary>
        /// Only checks that s starts with "[" and ends with "]": "[]" and "[abc]" pass, "{}" fails,
        /// the content is not parsed, and s must not be null.
        /// </summary>
        public static bool EJson(string s)
        {
            return
                s.StartsWith("[") && s.EndsWith("]");
        }

    }


    /// <summary>
    /// Three fixed id sets. readonly fixes only the array references, so their elements are shared
    /// by all callers.
    /// </summary>
    public class Vars
    {
        public static readonly int[] LEI = { 21, 25, 22 };
        public static readonly int[] LEII = { 26, 23, 24 };
        public static readonly int[] LEIII = { 43 };
    }

}
