/*
 * Exercises DadosExtraService against the shared School fixture databases: submitting answers and
 * the resubmission flag, merging saved answers with the configured questions, and deleting
 * answers. Each test writes under its own student number (9001, 9002, 9003) in one year, so rows
 * one test leaves in the shared store never reach another test's assertions.
 */
using System.Collections.Generic;
using System.Linq;
using Caracterizacao.Config;
using Caracterizacao.ObjectPersister;
using Xunit;

namespace Caracterizacao.Tests
{
    [Collection("School")]
    public class AnswersTests
    {
        const int Ano = 2033;
        /// <summary>
        /// The id that ConfigTests expects a year's template questionnaire to carry; saved answers
        /// are merged against its questions.
        /// </summary>
        const string Modelo = "994DE5B7-023B-4505-A3C0-F2693879F9C9";

        /// <summary>
        /// Turns a flat property, answer, property, answer list into lines, so Linhas("Saúde",
        /// "Sim") gives one line; an odd trailing item is dropped by the integer division.
        /// </summary>
        static List<LinhaDadosExtra> Linhas(params string[] propriadadeResposta) =>
            Enumerable.Range(0, propriadadeResposta.Length / 2)
                .Select(i => new LinhaDadosExtra { Propriadade = propriadadeResposta[2 * i], Resposta = propriadadeResposta[2 * i + 1] }).ToList();

        [Fact]
        public void StudentMayAnswerUntilSubmittedAndAgainOnlyWhenAllowed()
        {
            // The steps must run in this order, because each assertion checks the state left by
            // the call before it: a first submit closes the questionnaire, the flag reopens it, a
            // resubmit closes it again and toggling reopens it.
            Assert.True(DadosExtraService.AlunoPodeResponderQuestionario("9001", Ano));

            DadosExtraService.SaveExtrasAndSetSubmetido("9001", Ano, Linhas("Saúde", "Sim"));
            Assert.True(DadosExtraService.QuestionarioRespondido("9001", Ano));
            Assert.False(DadosExtraService.AlunoPodeResponderQuestionario("9001", Ano));

            DadosExtraService.SetPodeSubmeterNovamente("9001", Ano, true);
            Assert.True(DadosExtraService.AlunoPodeResponderQuestionario("9001", Ano));

            DadosExtraService.SaveExtrasAndSetSubmetido("9001", Ano, Linhas("Saúde", "Não"));
            Assert.False(DadosExtraService.AlunoPodeResponderQuestionario("9001", Ano));
            DadosExtraService.TogglePodeSubmeterNovamente("9001", Ano);
            Assert.True(DadosExtraService.AlunoPodeResponderQuestionario("9001", Ano));
        }

        [Fact]
        public void SavedAnswersAreMergedWithTheConfiguredQuestions()
        {
            // Of these three answers only Saúde matches an active configured question: Removida
            // matches none and Sexo is expected only from Get, not editable.
            DadosExtraService.SaveExtras("9002", Ano, Linhas("Saúde", "Sim", "Removida", "x", "Sexo", "Feminino"));

            var extras = DadosExtraService.GetExtras("9002", Ano, Modelo);
            var saude = extras.Single(l => l.Propriadade == "Saúde");
            Assert.Equal("Sim", saude.Resposta);
            Assert.Equal(new List<string> { "Sim", "Não" }, saude.OpcoesRespostas);
            Assert.True(saude.ToEdit);
            Assert.DoesNotContain(extras, l => l.Propriadade == "Removida" || l.Propriadade == "Sexo");
            Assert.All(extras.Where(l => l.Propriadade != "Saúde"), l => Assert.Equal("", l.Resposta));

            var todas = DadosExtraService.Get("9002", Ano, Modelo);
            Assert.Contains(todas, l => l.Propriadade == "Removida" && l.Categoria == null);
            Assert.Contains(todas, l => l.Propriadade == "Sexo" && l.Resposta == "Feminino" && !l.ToEdit);

            var grupos = DadosExtraService.GetExtrasAgrupados("9002", Ano, Modelo);
            // Groups are expected one per distinct category, in ascending order of each group's
            // lowest OrdemCategoria, with the lines inside a group in ascending Ordem.
            Assert.Equal(extras.Select(l => l.Categoria).Distinct().Count(), grupos.Count);
            Assert.Equal(grupos.Values.Select(g => g.Min(l => l.OrdemCategoria)).OrderBy(o => o), grupos.Values.Select(g => g.Min(l => l.OrdemCategoria)));
            Assert.All(grupos.Values, g => Assert.Equal(g.Select(l => l.Ordem).OrderBy(o => o), g.Select(l => l.Ordem)));
        }

        [Fact]
        public void DeletedAnswersLeaveAnEmptyUnansweredRecord()
        {
            DadosExtraService.SaveExtras("9003", Ano, Linhas("Saúde", "Sim"));
            // Deleting after a save is expected to leave a record that still exists but counts as
            // unanswered.
            DadosExtraService.DeleteExtras("9003", Ano);

            Assert.False(DadosExtraService.QuestionarioRespondido("9003", Ano));
            Assert.All(DadosExtraService.GetExtras("9003", Ano, Modelo), l => Assert.Equal("", l.Resposta));
        }
    }
}
