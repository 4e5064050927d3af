/*
 * For each school key, loads its question list, or the default list when none is stored. It gives
 * categories an order when none has one, numbers unordered questions within their category, and
 * makes the medication question user-fillable. The list is written back only when one of these
 * changes was made.
 */
using Caracterizacao.Config;
using Caracterizacao.Helpers;
using Caracterizacao.ObjectPersister;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Caracterizacao.DAL
{
    /// <summary>
    /// Estrutura inicial para implementar caracterização da turma
    /// </summary>
    internal class V1 : UpdateBase
    {
        private const string KEY_PREFIX = "Caraterizacao";

        private const string DELIMITER = "#";

        #region Persistencia

        private const string DataStoreName = "_NewModelPersistence";
        private const string PkField = "Pk_NewModelPersistence";

        #endregion

        protected override string Description => "Estrutura inicial para implementar caracterização da turma.";

        protected override int VersionNumber => 1;

        protected override void Run()
        {
            List<int> IDsDasInstituicoes = new List<int>();

            foreach (string key in SQL.Q(BdItem.inovarDados, $"Select  {PkField} from {DataStoreName} where {PkField} like '{KEY_PREFIX}%'", SQL.EmptyParam).Distinct<string>(PkField))
            {

                // The ID is the text after the last '#': "Caraterizacao#42" gives "42", while a
                // key with no numeric tail is skipped.
                string ID = key.Split(DELIMITER.ToCharArray()).Last();
                if (Utils.IsInteger(ID))
                {
                    IDsDasInstituicoes.Add(int.Parse(ID));
                }
            }

            foreach (int ID in IDsDasInstituicoes)
            {
                string key = $"{KEY_PREFIX}{DELIMITER}{ID}";
                List<Pergunta> gestorQuestionarios = Persister.DeSerializeModel<List<Pergunta>>(key);

                if(gestorQuestionarios == null)
                {
                    gestorQuestionarios = Config.DefaultConfig.DefaultConfigIncial();
                }

                bool save = false;
                
                // Categories are numbered only when every question has category order 0; a partly
                // ordered list keeps its values.
                if(gestorQuestionarios.Where(x=>  x.OrdemDaCategoria != 0).Count() == 0)
                {
                    save = true;

                    var categorias = gestorQuestionarios.Select(x => x.Categoria).Distinct();

                    // Numbers follow the first appearance of each category: categories A, B, A, C
                    // get 1, 2, 1, 3.
                    int i = 1;
                    foreach (string categoria in categorias)
                    {
                        gestorQuestionarios.Where(x => x.Categoria == categoria)
                                            .ToList()
                                            .ForEach(x=> 
                                                    {
                                                        x.OrdemDaCategoria = i;
                                                    });
                        i++;
                    }
                }

                if (gestorQuestionarios.Where(x => x.Ordem == 0).Count() != 0)
                {
                    save = true;

                    foreach (Pergunta item in gestorQuestionarios)
                    {
                        if(item.Ordem== 0)
                        {
                            // Max is read as the loop goes, so it counts orders set earlier in
                            // this loop: a category with orders 0, 2, 0 becomes 3, 2, 4.
                            item.Ordem = gestorQuestionarios.Where(x => x.Categoria == item.Categoria).Max(c => c.Ordem) + 1;
                        }
                    }
                }

                // Only the first question whose Propriadade is "Medicação" and that is not yet
                // fillable is changed.
                var medicacao = gestorQuestionarios.FirstOrDefault(x => x.Propriadade == "Medicação" && !x.PodeSerPreenchidoPeloUtilizador);
                if (medicacao != null)
                {
                    medicacao.PodeSerPreenchidoPeloUtilizador = true;
                    save = true;
                }


                if (save)
                {
                    Save(gestorQuestionarios, key);
                }
            }
        }

        public void Save(List<Pergunta> q, string key)
        {
            Persister.SerializeModel(q, key);
        }
    }
}
