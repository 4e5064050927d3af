/*
 * Keeps each student's questionnaire answers and a per-student resubmission flag for one school
 * year. Both are stored through Persister as JSON under keys built from the year and the process
 * number. Reads merge the saved answer lines with the current question definitions from
 * ConfigService, so labels, order, categories and options come from configuration while each saved
 * Resposta is kept. A student may answer when nothing is stored yet; otherwise the config flag
 * decides, and SaveExtrasAndSetSubmetido clears that flag after each submission.
 */
using Caracterizacao.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caracterizacao.ObjectPersister
{
    public class DadosExtraService
    {
        const string KEY_PREFIX = "CaratericaoExtra";
        const string DELIMITER = "#";

        /// <summary>
        /// Key for the answer list: year 7 and process "1234" give "7#CaratericaoExtra#1234".
        /// BuildKeyConfigAluno uses the same shape with another middle segment, so the two records
        /// never share a key.
        /// </summary>
        private static string BuildKey(string numeroProcesso, int anoLetivo)
        {
            return anoLetivo + DELIMITER + KEY_PREFIX + DELIMITER + numeroProcesso;
        }

        /// <summary>
        /// True when a record is stored under the key and deserializes to a non-empty list.
        /// DeleteExtras writes an empty list rather than removing the row, which counts as not
        /// answered.
        /// </summary>
        public static bool QuestionarioRespondido(string numeroProcesso, int anoLetivo)
        {
            var key = BuildKey(numeroProcesso, anoLetivo);
            return Persister.DeSerializeModel<List<LinhaDadosExtra>>(key)?.Count > 0;
        }


        /// <summary>
        /// When answers exist, the stored flag decides. With no flag stored, the default of a new
        /// LinhaDadosExtraConfigAluno applies.
        /// </summary>
        public static bool AlunoPodeResponderQuestionario(string numeroProcesso, int anoLetivo)
        {

            if (!QuestionarioRespondido(numeroProcesso, anoLetivo))
                return true;

            return GetIfAlunoCanSubmeterNovamente(numeroProcesso, anoLetivo);
        }

        public static List<LinhaDadosExtra> GetExtras(string numeroProcesso, int anoLetivo, string idQuestionario)
        {
            var configService = new ConfigService(anoLetivo);

            var key = BuildKey(numeroProcesso, anoLetivo);
            var l = Persister.DeSerializeModel<List<LinhaDadosExtra>>(key);
            if (l == null)
            {
                l = new List<LinhaDadosExtra>();
            }

            var propriadades = configService.GetQuestions(idQuestionario);

            var nomesProps = propriadades
                .Select(x => x.Propriadade)
                .Distinct();
            
            // For each configured question, the first saved line with the same Propriadade is
            // reused so its Resposta survives; otherwise a line with an empty Resposta is added.
            // All metadata is then overwritten from configuration, and question types other than
            // Default and OpcoesMultiplas end with an empty option list.
            foreach (var p in propriadades)
            {
                var nomePropriadade = p.Propriadade;
                var o = l.FirstOrDefault(x => x.Propriadade == nomePropriadade);
                if (o == null)
                {
                    o = new LinhaDadosExtra();
                    o.Resposta = "";
                    l.Add(o);
                }

                o.OrdemCategoria = p.OrdemDaCategoria;
                o.Legenda = p.Legenda;
                o.Propriadade = p.Propriadade;
                o.Categoria = p.Categoria;
                o.Ordem = p.Ordem;
                o.OpcoesRespostas = new List<string>();
                o.TipoResposta = p.TipoResposta;
                o.Ativo = p.Ativo;
                o.ToEdit = p.PodeSerPreenchidoPeloUtilizador;

                if (p.TipoResposta == Helpers.TiposResposta.Opcoes || p.TipoResposta == Helpers.TiposResposta.OpcoesMultiplas)
                {
                    o.OpcoesRespostas = p.Opcoes;
                }
            }
            // Drops lines without a category and saved lines whose property is no longer among
            // this questionnaire's questions. The merged list is not written back to storage.
            return
                l
                    .Where(x => x.Categoria != null && nomesProps.Contains(x.Propriadade))
                    .ToList();
        }

        /// <summary>
        /// Runs the same merge as GetExtras, but over every property from GetAllProperties and with
        /// interval options added. It returns all lines unfiltered, including saved ones that are
        /// no longer configured.
        /// </summary>
        public static List<LinhaDadosExtra> Get(string numeroProcesso, int anoLetivo, string idQuestionario)
        {
            var configService = new ConfigService(anoLetivo);

            var key = BuildKey(numeroProcesso, anoLetivo);
            var l = Persister.DeSerializeModel<List<LinhaDadosExtra>>(key);
            if (l == null)
            {
                l = new List<LinhaDadosExtra>();
            }

            var propriadades = configService.GetAllProperties(idQuestionario);

            foreach (var p in propriadades)
            {
                var nomePropriadade = p.Propriadade;
                var o = l.FirstOrDefault(x => x.Propriadade == nomePropriadade);
                if (o == null)
                {
                    o = new LinhaDadosExtra();
                    o.Resposta = "";
                    l.Add(o);
                }

                o.OrdemCategoria = p.OrdemDaCategoria;
                o.Legenda = p.Legenda;
                o.Propriadade = p.Propriadade;
                o.Categoria = p.Categoria;
                o.Ordem = p.Ordem;
                o.OpcoesRespostas = new List<string>();
                o.TipoResposta = p.TipoResposta;
                o.Ativo = p.Ativo;
                o.ToEdit = p.PodeSerPreenchidoPeloUtilizador;

                if (p.TipoResposta == Helpers.TiposResposta.Opcoes || p.TipoResposta == Helpers.TiposResposta.OpcoesMultiplas)
                {
                    o.OpcoesRespostas = p.Opcoes;
                }
                else if (p.TipoResposta == Helpers.TiposResposta.Itervalos)
                {
                    // Each interval pair becomes text: Key 0 and Value 5 give "[0 , 5]".
                    o.OpcoesRespostas = p.Intervalo.Select(x => "[" + x.Key + " , " + x.Value + "]").ToList();
                }
            }

            return l;
        }


        public static Dictionary<string, List<LinhaDadosExtra>> GetExtrasAgrupados(string numeroProcesso, int anoLetivo, string idQuestionario)
        {
            var l = GetExtras(numeroProcesso, anoLetivo, idQuestionario);

            var result = new Dictionary<string, List<LinhaDadosExtra>>();


            // Categories are ordered by the smallest OrdemCategoria among their lines, since
            // Distinct keeps first occurrences after sorting, and the dictionary keys are added in
            // that order.
            var cats = l
                .OrderBy(x => x.OrdemCategoria)
                .Select(x => x.Categoria)
                .Distinct()
                .Where(x => x != null);

            foreach (var k in cats)
            {
                result[k] = new List<LinhaDadosExtra>();
            }

            // GetExtras leaves only lines with a non-null category, and every such category was
            // added as a key above, so the lookup finds its list. Within a category, lines follow
            // Ordem.
            foreach (var o in l.OrderBy(x => x.Ordem))
            {
                result[o.Categoria].Add(o);
            }

            return result;
        }


        /// <summary>
        /// Replaces the whole stored list for this student and year; lines left out of d are lost.
        /// </summary>
        public static void SaveExtras(string numeroProcesso, int anoLetivo, List<LinhaDadosExtra> d)
        {
            var key = BuildKey(numeroProcesso, anoLetivo);

            Persister.SerializeModel(d, key);

        }

        public static void DeleteExtras(string numeroProcesso, int anoLetivo)
        {
            var l = new List<LinhaDadosExtra>();
            SaveExtras(numeroProcesso, anoLetivo, l);
        }


        /// <summary>
        /// Answers are saved first and then the flag is set to false. The student cannot submit
        /// again until SetPodeSubmeterNovamente or TogglePodeSubmeterNovamente sets it back to
        /// true.
        /// </summary>
        public static void SaveExtrasAndSetSubmetido(string numeroProcesso, int anoLetivo, List<LinhaDadosExtra> d)
        {
            SaveExtras(numeroProcesso, anoLetivo, d);
            SetSubmetido(numeroProcesso, anoLetivo);
        }

        #region Config Aluno

        public static bool GetIfAlunoCanSubmeterNovamente(string numeroProcesso, int anoLetivo)
        {
            return
                GetDadosExtraConfigAluno(numeroProcesso, anoLetivo)
                .PodeSubmeterNovamente;
        }


        /// <summary>
        /// Never returns null: a missing record yields a new default object, which is stored only
        /// when one of the setters writes it.
        /// </summary>
        private static LinhaDadosExtraConfigAluno GetDadosExtraConfigAluno(string numeroProcesso, int anoLetivo)
        {
            var key = BuildKeyConfigAluno(numeroProcesso, anoLetivo);
            var o = Persister.DeSerializeModel<LinhaDadosExtraConfigAluno>(key);
            if (o == null)
            {
                o = new LinhaDadosExtraConfigAluno();
            }

            return o;

        }


        public static void SetPodeSubmeterNovamente(string numeroProcesso, int anoLetivo, bool pode)
        {
            var o = GetDadosExtraConfigAluno(numeroProcesso, anoLetivo);
            if (o != null)
            {
                o.PodeSubmeterNovamente = pode;
            }
            var key = BuildKeyConfigAluno(numeroProcesso, anoLetivo);
            Persister.SerializeModel(o, key);

        }

        /// <summary>
        /// Reads, flips and writes the flag, so false becomes true; a student with no stored flag
        /// gets the inverse of the default.
        /// </summary>
        public static void TogglePodeSubmeterNovamente(string numeroProcesso, int anoLetivo)
        {
            var o = GetDadosExtraConfigAluno(numeroProcesso, anoLetivo);
            if (o != null)
            {
                o.PodeSubmeterNovamente = !o.PodeSubmeterNovamente;
            }
            var key = BuildKeyConfigAluno(numeroProcesso, anoLetivo);
            Persister.SerializeModel(o, key);

        }


        public static void SetSubmetido(string numeroProcesso, int anoLetivo)
        {
            SetPodeSubmeterNovamente(numeroProcesso, anoLetivo, false);
        }


        public static string GetTextoEnquadramento(int anoLetivo, string idQuestionario)
        {
            var configService = new ConfigService(anoLetivo);
            return configService.GetTextoEnquadramento(idQuestionario);
        }



        private static string BuildKeyConfigAluno(string numeroProcesso, int anoLetivo)
        {
            return anoLetivo + DELIMITER + "CaracterizacaoExtraConfigAluno" + DELIMITER + numeroProcesso;

        }

        #endregion

    }
}
