/*
 * For each school key, wraps the stored flat question list in one template questionnaire and saves
 * it over the same key. The questionnaire has a fixed ID and the name "Questionário modelo". A
 * school is skipped when its stored data, read as questionnaires, has any entry with a Nome.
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
    /// Conversão do sistema de caracterização da turma num gestor de questionarios
    /// </summary>
    internal class V2 : UpdateBase
    {
        private const string KEY_PREFIX = "Caraterizacao";

        private const string DELIMITER = "#";


        /// <summary>
        /// Every school's template questionnaire gets this same ID.
        /// </summary>
        private const string GUID = "994DE5B7-023B-4505-A3C0-F2693879F9C9";

        protected override string Description => "Conversão do sistema de caracterização da turma num gestor de questionarios.";

        protected override int VersionNumber => 2;

        protected override void Run()
        {
            List<int> IDsDasInstituicoes = new List<int>();
            
            foreach (string key in SQL.Q(BdItem.inovarDados, $"Select  Pk_NewModelPersistence from _NewModelPersistence where Pk_NewModelPersistence like '{KEY_PREFIX}%'", SQL.EmptyParam).Distinct<string>("Pk_NewModelPersistence"))
            {
                
                string ID = key.Split(DELIMITER.ToCharArray()).Last();
                if (Utils.IsInteger(ID))
                {
                    IDsDasInstituicoes.Add(int.Parse(ID));
                }
            }

            foreach (int ID in IDsDasInstituicoes)
            {
                string key = $"{KEY_PREFIX}{DELIMITER}{ID}";

                List<Questionario> gestorQuestionarios = Persister.DeSerializeModel<List<Questionario>>(key);

                if (gestorQuestionarios != null)
                {
                    // A list where every Nome is null, including an empty list, counts as not
                    // converted and is rebuilt below.
                    if (gestorQuestionarios.Where(x => x.Nome == null).Count() != gestorQuestionarios.Count())
                    {
                        continue;
                    }

                }

                gestorQuestionarios = new List<Questionario>();

                // The same key is read a second time, now as the flat question list.
                List<Pergunta> Gestor = Persister.DeSerializeModel<List<Pergunta>>(key);
                
                if (Gestor == null)
                {
                    Gestor = DefaultConfig.DefaultConfigIncial();
                }

                // An empty question list adds no questionnaire, so an empty questionnaire list is
                // saved.
                if(Gestor.Count > 0)
                {
                    gestorQuestionarios.Add(new Questionario() { ID = GUID,  Nome = "Questionário modelo" ,Perguntas = Gestor });
                }

                Save(gestorQuestionarios, key);
                
            }
        }

        public void Save(List<Questionario> q, string key)
        {
            Persister.SerializeModel(q, key);
        }
    }
}
