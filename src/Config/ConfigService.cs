/*
 * Holds one school year's questionnaire setup, stored by the Persister under the key prefix, "#"
 * and the year. The constructor runs migrations on first use, loads the saved list and passes it
 * through PreparaQuestionarios, which uses defaults when nothing is saved, inserts a missing
 * introductory question and renames an old property. The list is saved back only if one of these
 * steps changed it. The lookup methods read the in-memory list, and the static GetAvailableYears
 * recovers the years from the stored keys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caracterizacao.DAL;
using Caracterizacao.Load;
using Caracterizacao.ObjectPersister;

namespace Caracterizacao.Config
{
	public class ConfigService
	{
		private const string KEY_PREFIX = "Caraterizacao";
		private const string DELIMITER = "#";
		/// <summary>
		/// Static, so only the first instance built runs the migrations, whatever its year.
		/// </summary>
		private static bool JAVERIFIQUEIAVERSAO = false;
		private readonly int anoLetivo;
		private List<Questionario> questionarios;

		public static IEnumerable<int> GetAvailableYears()
		{
			// The prefix and delimiter are stripped from each key, so a key built by BuildKey
			// gives back its year number. Keys whose remainder isn't an integer are skipped, and
			// the concurrent bag returns years in no set order.
			var pattern = $"{KEY_PREFIX}{DELIMITER}";
			var keys = Persister.GetKeysLike(pattern).ToList();
			if (keys == null || !keys.Any())
				return new List<int>();
			ConcurrentBag<int> years = new ConcurrentBag<int>();
			Parallel.ForEach(keys, (key) => {
				if (int.TryParse(key.Replace(pattern,""), out var ano))
				{
					years.Add(ano);
				}
			});
			return years;
		}

		public ConfigService(int anoLectivo)
		{
			this.anoLetivo = anoLectivo;
			this.Refresh();
		}

		private string BuildKey()
		{
			return $"{KEY_PREFIX}{DELIMITER}{this.anoLetivo}";
		}

		private void Refresh()
        {
			if (!JAVERIFIQUEIAVERSAO)
            {
				UpdateBase.RunMigrations();
				JAVERIFIQUEIAVERSAO = true;
            }
			var guardados = Persister.DeSerializeModel<List<Questionario>>(BuildKey());
			bool gravar = false;
			questionarios = PreparaQuestionarios(guardados, out gravar);
			// Saving only on change keeps an untouched year from being rewritten on every load.
			if (gravar)
            {
				Save(questionarios);
            }
		}

		/// <summary>
		/// Changes the given list in place and returns it, with gravar set if it must be saved.
		/// Null or empty input is replaced by the defaults, which are saved if non-empty, and both
		/// update steps then run on the resulting list.
		/// </summary>
		internal static List<Questionario> PreparaQuestionarios(List<Questionario> guardados, out bool gravar)
        {
			var q = guardados;
			gravar = false;
			if (q == null || q.Count == 0)
			{
				q = DefaultConfig.GetQuestionariosDefault();
				gravar = q.Any();
			}

			if (AddEnquadramentoIfNotExists(q))
			{
				gravar = true;
			}

			if (UpdatePerguntaDisciplinasComNegativaAnoAnterior(q))
            {
					gravar = true;
			}

			return q;
        }

		/// <summary>
		/// Vai adicinar uma pergunta de enquadramento caso esta não exista
		/// </summary>
		private static bool AddEnquadramentoIfNotExists(List<Questionario> questionarios)
        {
			if (questionarios == null || !questionarios.Any())
				return false;

			bool isChanged = false;
			foreach (var q in questionarios)
			{
				if (q.Perguntas != null)
				{
					if (!q.Perguntas.Any(x => x.IsEnquadramento))
					{
						// Index 0 puts the introductory question first; questionnaires with null
						// Perguntas are left as they are.
						q.Perguntas.Insert(0, DefaultConfig.GetPerguntaEnquadramento());
						isChanged = true;
					}
				}
			}
			return isChanged;
        }

		/// <summary>
		/// Vai alterar o nome da variavel disciplinas com negativa no ano anterior
		/// </summary>
		private static bool UpdatePerguntaDisciplinasComNegativaAnoAnterior(List<Questionario> questionarios)
        {
			if (questionarios == null || !questionarios.Any())
				return false;
			var isChanged = false;
			// Every question with this exact Propriadade takes the default's Propriadade and
			// Legenda, and its other fields stay as saved. After the rename no question matches,
			// so later loads report no change.
			var propriadadeToUpdate = "Disciplinas com negativa no ano anterior";
			var newPergunta = DefaultConfig.GetPerguntaDisciplinasComNegativaAnoAnterior();
			foreach (var q in questionarios)
			{
				if (q.Perguntas != null)
				{
					if (q.Perguntas.Any(x => x.Propriadade == propriadadeToUpdate))
					{
						foreach (var pergunta in q.Perguntas.Where(x => x.Propriadade == propriadadeToUpdate))
						{
							pergunta.Propriadade = newPergunta.Propriadade;
							pergunta.Legenda = newPergunta.Legenda;
							isChanged = true;
						}
					}

				}
			}
			return isChanged;
		}
        public List<Questionario> GetConfig() => this.questionarios;
		
		public Questionario GetQuestionarioOuModelo(string idDoQuestionario)
		{
			return EscolheQuestionario(questionarios, idDoQuestionario);
		}

		/// <summary>
		/// Picks the questionnaire with the given ID, else the one with the fixed model ID, else
		/// the first non-null entry. It returns null for a null or empty list.
		/// </summary>
		internal static Questionario EscolheQuestionario(List<Questionario> lista, string idDoQuestionario)
		{
			if (lista == null || lista.Count == 0)
				return null;

			if (!IsIdQuestionarioVazio(idDoQuestionario))
			{
				var q = lista.FirstOrDefault(x => x != null && x.ID == idDoQuestionario);
				if (q != null)
					return q;
			}

			var modelo = lista.FirstOrDefault(x => x != null && x.ID == DefaultConfig.GUIDDEFAULT);
			if (modelo != null)
				return modelo;

			return lista.FirstOrDefault(x => x != null);
		}

		/// <summary>
		/// Null, blank and "0" with surrounding spaces all count as no ID, e.g. " 0 ".
		/// </summary>
		internal static bool IsIdQuestionarioVazio(string idDoQuestionario) => string.IsNullOrWhiteSpace(idDoQuestionario) || idDoQuestionario.Trim() == "0";

        /// <summary>
        /// Only writes to storage; the in-memory list held by this instance is not reassigned.
        /// </summary>
        public void Save(List<Questionario> q) => Persister.SerializeModel(q, BuildKey());

        public static List<string> DaPropriadadesDefault() => MatriculasRegularLoader.GetConfigBaseProperties();

        /// <summary>
        /// These lookups need an exact ID: for an unknown ID FirstOrDefault yields null, and
        /// reading Perguntas throws NullReferenceException.
        /// </summary>
        public List<Pergunta> GetUserProperties(string idDoQuestionario) =>
			  this.questionarios.FirstOrDefault(x => x.ID == idDoQuestionario).Perguntas.Where(x => x.CreatedByUser).ToList();
		
		public List<Pergunta> GetQuestions(string idDoQuestionario) =>
			  this.questionarios.FirstOrDefault(x => x.ID == idDoQuestionario).Perguntas.Where(x => x.PodeSerPreenchidoPeloUtilizador).ToList();
		
		public string GetTextoEnquadramento(string idDoQuestionario)
        {
			var perguntas = this.questionarios.FirstOrDefault(x => x.ID == idDoQuestionario).Perguntas;
			if (perguntas == null || !perguntas.Any())
				return "";
			// An inactive introductory question is passed over, giving an empty string.
			var enquadramento = perguntas.FirstOrDefault(x => x.IsEnquadramento && x.Ativo);
			if (enquadramento == null)
				return "";

			return enquadramento.TextoEnquadramento;
		}
		/// <summary>
		/// ToList gives a new list, but the Pergunta objects in it are the stored ones.
		/// </summary>
		public List<Pergunta> GetAllProperties(string idDoQuestionario) => this.questionarios.FirstOrDefault(x => x.ID == idDoQuestionario).Perguntas.ToList();
    }
}
