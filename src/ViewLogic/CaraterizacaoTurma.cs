/*
 * Loads one questionnaire's questions and the students' answers for a school year when the object
 * is built, then turns those answers into counted lines grouped by category for display. Both
 * constructors go through one initializer that reads the questionnaire through ConfigService and
 * the answers through Loader. If no questionnaire is found, both collections stay empty, so every
 * query method returns empty results. GetLines walks each category and caption and picks a
 * counting method from each question's answer type. It then orders the counts, adds optional total
 * and mean entries, and merges several active "Outros" questions under one caption into a single
 * line.
 */
using Caracterizacao.Config;
using Caracterizacao.Helpers;
using Caracterizacao.Load;
using MilaLia.Core.Extensions.Collections;
using MilaLia.Core.Extensions.Statistical;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caracterizacao.ViewLogic
{
    /// <summary>
    /// Holds the state shared by every query method: the school year, one answer record per
    /// student, and the question definitions that drive GetLines.
    /// </summary>
    public class CaraterizacaoTurma
    {
        private int AnoLetivo;

        /// <summary>
        /// Student answer records; empty rather than null once the initializer has run.
        /// </summary>
        private IEnumerable<CaraterizacaoAluno> Caraterizacoes;
        private IEnumerable<Pergunta> Configuration;

         
        /// <summary>
        /// Loads answers without a class filter by passing idTurma 0 to the shared initializer.
        /// </summary>
        public CaraterizacaoTurma(string cnnIdent
                                  , string  cnnMisi
                                  , string cnnRegular
                                  , string cnnProfissional
                                  , string cnnRecorrente
                                  , IEnumerable<int> lProcessos
                                  , int anoLetivo
                                  , TipoDeEnsino tipoDeEnsino
                                  , string idQuestionario)
        {
            InitCaraterizacaoTurma(cnnIdent, cnnMisi, cnnRegular, cnnProfissional, cnnRecorrente, lProcessos, anoLetivo, tipoDeEnsino, idQuestionario, 0, false);
        }

      

        /// <summary>
        /// Same as the other constructor, but passes idTurma on to the loader.
        /// </summary>
        public CaraterizacaoTurma(string cnnIdent
                                  , string cnnMisi
                                  , string cnnRegular
                                  , string cnnProfissional
                                  , string cnnRecorrente
                                  , IEnumerable<int> lProcessos
                                  , int anoLetivo
                                  , TipoDeEnsino tipoDeEnsino
                                  , string idQuestionario
                                  , int idTurma)
        {
            InitCaraterizacaoTurma(cnnIdent, cnnMisi, cnnRegular, cnnProfissional, cnnRecorrente, lProcessos, anoLetivo, tipoDeEnsino, idQuestionario, idTurma, true);
        }
        private void InitCaraterizacaoTurma(string cnnIdent
                                  , string cnnMisi
                                  , string cnnRegular
                                  , string cnnProfissional
                                  , string cnnRecorrente
                                  , IEnumerable<int> lProcessos
                                  , int anoLetivo
                                  , TipoDeEnsino tipoDeEnsino
                                  , string idQuestionario, int idTurma, bool porTurma)
        {
            AnoLetivo = anoLetivo;
            // The configuration service is scoped to the school year, so the same id can resolve
            // to different questionnaires in different years.
            var questionario = new ConfigService(AnoLetivo).GetQuestionarioOuModelo(idQuestionario);

            // Empty lists let every later Any() check return early instead of failing on null.
            if (questionario == null)
            {
                Configuration = new List<Pergunta>();
                Caraterizacoes = new List<CaraterizacaoAluno>();
                return;
            }


            Configuration = questionario.Perguntas ?? new List<Pergunta>();
           

            var l = new Loader(cnnIdent, cnnMisi, cnnRegular, cnnProfissional, cnnRecorrente);

            // Answers are loaded with the resolved questionnaire's own ID, not the idQuestionario
            // argument.
            Caraterizacoes = l.GetCaracterizacaoTurma(lProcessos, anoLetivo, tipoDeEnsino, questionario.ID, idTurma);

        }

        

        /// <summary>
        /// Looks up the first student whose Processo matches, writes the enrollment values into
        /// that student's CaratericaoExtra dictionary, and returns it; on a duplicate key the
        /// enrollment value wins.
        /// </summary>
        public Dictionary<string, string> GetCaraterizacaoAluno(string numeroProcesso)
        {
            if (Caraterizacoes == null || !Caraterizacoes.Any())
            {
                return new Dictionary<string, string>();
            }

            var c = this.Caraterizacoes.FirstOrDefault(x => x.Processo == numeroProcesso);

            if (c == null)
            {
                return new Dictionary<string, string>();
            }
            foreach (var s in c.CaratericaoMatricula)
            {
                c.CaratericaoExtra[s.Key] = s.Value;
            }

            return c.CaratericaoExtra;
        }


        /// <summary>
        /// Counts multiple-choice answers: an answer shaped like a JSON array adds its distinct
        /// elements, and any other answer counts as one choice. For example, answers ["A","B"], "A"
        /// and ["A","A"] give A=3 and B=1. Matching is case-sensitive, and values not listed in
        /// intervalos are not counted.
        /// </summary>
        private IEnumerable<Tuple<string,int>> ContaMultiplas(string propriadade, List<string> intervalos)
        {
            var lVals = new List<Tuple<string, int>>();

            if (intervalos == null)
            {
                return lVals;
            }

            var vals = new List<string>();
            if (Caraterizacoes == null || !Caraterizacoes.Any())
            {
                return lVals;
            }

            foreach (var valor in Caraterizacoes.Where(x => !Utils.IsEmpty(x.Valor(propriadade))).Select(x => x.Valor(propriadade)).ToList())
            {
                vals.AddRange(EJson(valor) && valor.FromJson<List<string>>() != null ? valor.FromJson<List<string>>().Distinct() : new string[] { valor }.ToList());
            }
          

            foreach (var item in intervalos)
            {
                lVals.Add(Tuple.Create(item, vals.Where(x => x == item).Count()));
            }

            return lVals;
        }
        /// <summary>
        /// Groups non-empty answers case-insensitively under their lowercased value, so "Sim",
        /// "sim" and "Não" give ("sim",2) and ("não",1). The query is lazy and runs against the
        /// records each time it is enumerated.
        /// </summary>
        private IEnumerable<Tuple<string, int>> Conta(string propriadade)
        {
            if (Caraterizacoes == null || !Caraterizacoes.Any())
            {
                return new List<Tuple<string, int>>();
            }
            return Caraterizacoes
                .Where(x => !Utils.IsEmpty(x.Valor(propriadade)))
                .Select(x => x.Valor(propriadade))
                .GroupBy(val => val.ToLower())
                .Select(group => Tuple.Create(group.Key, group.Count()));
        }

        /// <summary>
        /// Each key/value pair is a range. With no ranges, the raw grouped counts are returned.
        /// </summary>
        public IEnumerable<Tuple<string, int>> Conta(string propriadade, Dictionary<string, string> intervalos)
        {
            var lVals = new List<Tuple<string, int>>();
            var countTupleList = Conta(propriadade);

            if (intervalos == null || intervalos.Count() == 0)
            {
                return countTupleList;
            }

            foreach (var kv in intervalos)
            {
                // For {"10":"12"}, GetRange yields "10","11","12", the counts of those three
                // values are summed, and the label becomes "[10 , 12]". When both bounds are
                // equal, the label is just the key.
                var lRange = GetRange(kv.Key, kv.Value);

                lVals.Add(Tuple.Create(kv.Key == kv.Value ? kv.Key : "[" + kv.Key + " , " + kv.Value + "]",
                                       countTupleList.Where(t => lRange.Contains(t.Item1)).Sum(v => v.Item2)));
            }

            return lVals;
        }

        /// <summary>
        /// Counts one entry per listed option, matching case-insensitively but keeping the option's
        /// own casing as the label. Options nobody chose get 0.
        /// </summary>
        public IEnumerable<Tuple<string, int>> Conta(string propriadade, List<string> intervalos)
        { 
            var lVals = new List<Tuple<string, int>>();
            var countTupleList = Conta(propriadade).ToList();

            if (intervalos == null || intervalos.Count() == 0)
            {
                return countTupleList;
            }

            foreach (var kv in intervalos)
            {
                lVals.Add(Tuple.Create(kv, countTupleList.Where(t=> t.Item1.ToLower() == kv.ToLower()).Sum(v => v.Item2)));
            }

            return lVals;
        }

        /// <summary>
        /// Keeps only answers that Utils.IsNumeric accepts and parses them with double.Parse.
        /// GetLines uses these values for the mean.
        /// </summary>
        public IEnumerable<double> ListaValor(string propriadade)
        {
            if (Caraterizacoes == null || !Caraterizacoes.Any())
            {
                return new List<double>();
            }
            return Caraterizacoes.Where(x => !Utils.IsEmpty(x.Valor(propriadade)) && Utils.IsNumeric(x.Valor(propriadade)))
                .Select(x => double.Parse(x.Valor(propriadade)));
            
        }

        /// <summary>
        /// Union of property names across all students, with no duplicates.
        /// </summary>
        public IEnumerable<string> ListaPropriadades()
        {
            if (Caraterizacoes == null || !Caraterizacoes.Any())
            {
                return new List<string>();
            }
            return Caraterizacoes.SelectMany(x => x.Propriadades()).Distinct();
        }


        public List<DataViewLineHolder> GetLines()
        {
            var linesHolder = new List<DataViewLineHolder>();


            // Category order comes from the questions; if several questions share a category, the
            // last one read sets the order.
            Dictionary<string, int> dOrdemCategorias = new Dictionary<string, int>();
            foreach (var q in Configuration)
            {
                dOrdemCategorias[q.Categoria] = q.OrdemDaCategoria;
            }


            // The framing question's category is left out of the captions and filtered out of the
            // result.
            var pEnquadramento = DefaultConfig.GetPerguntaEnquadramento();

            foreach (var cat in Configuration.Select(x => x.Categoria).Distinct())
            {
                string sCat = cat;

                // One entry per distinct caption among aggregatable questions in this category.
                // The questions for each caption are then picked again below, keeping only active
                // ones.
                var lstLegendas = Configuration.Where(conf => conf.Categoria == cat
                                                            && conf.ParaAgregacao
                                                            && conf.Categoria != pEnquadramento.Categoria)
                                                .Distinct(conf => conf.Legenda);

                // Maps each property to its order within the category. Every question in lConfig
                // belongs to this category, so the lookups below always find a key.
                var dOrdemPerguntasCategoria = new Dictionary<string, int>();
                foreach (var q in Configuration.Where(conf => conf.Categoria == cat))
                {
                    dOrdemPerguntasCategoria[q.Propriadade] = q.Ordem;
                }

                var lLines = new List<DataViewLine>();
                var lastProp = "";

                foreach (var leg in lstLegendas)
                {
                    var lConfig = Configuration.Where(conf => conf.Categoria != pEnquadramento.Categoria && conf.Legenda == leg
                                                        && conf.Categoria == cat
                                                        && conf.Ativo).ToList();

                    // An "Outros" caption with more than one active question is folded into one
                    // line: each question contributes its "Sim" count, labelled by its property
                    // name.
                    var bIsOutrosWithMultipleChoice = lConfig.Count() > 1 && leg == "Outros";

                    List<Tuple<string, int>> lValoresOutros = new List<Tuple<string, int>>();

                    foreach (var config in lConfig)
                    {
                        var l = new List<Tuple<string, string>>();
                        List<Tuple<string, int>> lValores = new List<Tuple<string, int>>();
                        if (config.Opcoes == null)
                        {
                            // Opcoes on the shared question objects is filled and extended here,
                            // so repeated GetLines calls append again. The Distinct calls before
                            // counting keep the counts unchanged.
                            config.Opcoes = new List<string>();
                        }

                        if (config.TipoResposta == TiposResposta.Opcoes)
                        {
                            // Adds values found inside JSON-array answers, so choices that are not
                            // configured still get a count.
                            config.Opcoes.AddRange(GetMultiplas(config.Propriadade).Distinct().ToList());
                            lValores = OrderBy(config, Conta(config.Propriadade, config.Opcoes.Distinct().ToList()).ToList());
                        }
                        else if (config.TipoResposta == TiposResposta.OpcoesMultiplas)
                        {

                            config.Opcoes.AddRange(GetMultiplas(config.Propriadade).Distinct().ToList());
                            lValores = OrderBy(config, ContaMultiplas(config.Propriadade, config.Opcoes.Distinct().ToList()).ToList());
                        }
                        else if (config.PodeSerPreenchidoPeloUtilizador)
                        {
                            // Questions the user can fill in freely are counted by the ranges in
                            // Intervalo. Other questions are counted against OrdemEmLista.
                            lValores = OrderBy(config, Conta(config.Propriadade, config.Intervalo).ToList());
                        }
                        else
                        {
                            lValores = OrderBy(config, Conta(config.Propriadade, config.OrdemEmLista).ToList());

                        }
                    



                        // True when any count is labelled "sim", compared case-insensitively.
                        var bHasSim = lValores.Exists(x => x.Item1.ToLower() == "Sim".ToLower());

                        if (!bIsOutrosWithMultipleChoice && config.ComTotais)
                        {
                            // The total is the sum of the shown counts, not the number of
                            // students. In multiple-choice questions, a student adds one for each
                            // option chosen.
                            l.Add(Tuple.Create("Total", lValores.Sum(x => x.Item2).ToString()));
                        }
                        if (!bIsOutrosWithMultipleChoice && config.ComMedia)
                        {
                            // Mean of the numeric answers, formatted with two decimals.
                            l.Add(Tuple.Create("Média", ListaValor(config.Propriadade).Mean().ToString("0.00")));
                        }

                        if (bIsOutrosWithMultipleChoice && bHasSim)
                        {
                            lValoresOutros.Add(Tuple.Create(config.Propriadade, lValores.FirstOrDefault(x => x.Item1.ToLower() == "Sim".ToLower()).Item2));
                        }
                        else if (bIsOutrosWithMultipleChoice && !bHasSim)
                        {
                            lValoresOutros.Add(Tuple.Create(config.Propriadade, 0));
                        }
                        else if (!bIsOutrosWithMultipleChoice)
                        {
                            lLines.Add(new DataViewLine
                            {
                                Legenda = leg, Items = lValores
                                , OtherItems = l
                                , Ordem = dOrdemPerguntasCategoria[config.Propriadade]
                            });
                        }


                        lastProp = config.Propriadade;
                    }

                    if (bIsOutrosWithMultipleChoice)
                    {
                        // The merged "Outros" line takes the order of the last question processed
                        // under that caption.
                        lLines.Add(new DataViewLine { Legenda = leg, Items = lValoresOutros, Ordem = dOrdemPerguntasCategoria[lastProp] });
                    }



                }



                // Categories that produced no lines are skipped.
                if (lLines.Count > 0)

                    linesHolder.Add(new DataViewLineHolder { Categoria = sCat, ListaDeLinhas = lLines, Ordem = dOrdemCategorias[sCat] });

            }

            return linesHolder.Where(x => x.Categoria != DefaultConfig.GetPerguntaEnquadramento().Categoria).ToList();
        }

        /// <summary>
        /// Sorts by count descending when OrdemByValue is set, and by label descending when there
        /// is no OrdemEmLista. Otherwise it follows OrdemEmLista with exact, case-sensitive
        /// matching, so counts whose label is not in the list are dropped.
        /// </summary>
        private List<Tuple<string, int>> OrderBy(Pergunta c, List<Tuple<string,int>> lValores)
        {
            if (c.OrdemByValue)
            {
               return lValores.OrderByDescending(x => x.Item2).ToList();
            }
            if (c.OrdemEmLista == null || c.OrdemEmLista.Count() == 0)
            {
                return lValores.OrderByDescending(x => x.Item1).ToList();
            }

            List<Tuple<string, int>> lReturn = new List<Tuple<string, int>>();

            foreach (var ordem in c.OrdemEmLista)
            {
                foreach (var item in lValores.Where(x=> x.Item1 == ordem))
                {
                    lReturn.Add(item);
                }
                
            }
            return lReturn;
        }

        /// <summary>
        /// Both numeric: every integer from start to end inclusive, so "3","5" gives "3","4","5"
        /// and "5","3" gives nothing. Otherwise the two bounds are returned as they are.
        /// </summary>
        private List<string> GetRange(string start, string end)
        {
            var ret = new List<string>();

            if (!Utils.IsNumeric(start) || !Utils.IsNumeric(end))
            {
                return new List<string>() { start, end };
            }

            for (int i = Int32.Parse(start); i <= Int32.Parse(end); i++)
            {
                ret.Add(i.ToString());
            }

            return ret;
        }
        /// <summary>
        /// Collects the distinct elements of every JSON-array answer for the property. Answers that
        /// are not arrays add nothing.
        /// </summary>
        private IEnumerable<string> GetMultiplas(string propriadade)
        {

            var valuesVals = new List<string>();
            if (Caraterizacoes == null || !Caraterizacoes.Any())
            {
                return valuesVals;
            }

            foreach (var valor in Caraterizacoes.Where(x => !Utils.IsEmpty(x.Valor(propriadade))).Select(x => x.Valor(propriadade)).ToList())
            {
                List<string> lista = valor.FromJson<List<string>>();
                if (!EJson(valor) || lista == null)
                {
                   lista = new List<string>();
                }
                valuesVals.AddRange(lista);

            }

            return valuesVals.Distinct();
        
        }

        /// <summary>
        /// Only checks the surrounding brackets; the content is not parsed here.
        /// </summary>
        private bool EJson(string s)
        {
            return s.StartsWith("[") && s.EndsWith("]");
        }
    }


    /// <summary>
    /// One display row: Items holds the count for each label, and OtherItems holds the total and
    /// mean as text.
    /// </summary>
    public class DataViewLine
    {
        public bool CreatedByUser = false;

        public string Legenda { get; set; }

        public List<Tuple<string, int>> Items = new List<Tuple<string, int>>();

        public int Ordem { get; set; }

        public List<Tuple<string, string>> OtherItems = new List<Tuple<string, string>>();

    }

    /// <summary>
    /// One category with its rows, plus the order taken from the questions.
    /// </summary>
    public class DataViewLineHolder
    {
        public List<DataViewLine> ListaDeLinhas { get; set; }

        public string Categoria { get; set; }

        public int Ordem { get; set; }
    }

}
