using System;
using System.Collections.Generic;
using System.IO;
using Caracterizacao.Config;
using InovarMais.Core.Shared;
using ServiceStack.Text;
using Stubs;
using Xunit;

namespace Caracterizacao.Tests
{
    /// <summary>
    /// The example's school in fresh stand-in databases, with a few more rows: a secondary student
    /// with graded subjects and Portuguese as a non-native language, a passing basic grade, a school path entry, and an old flat question
    /// list, kept where an older installation stored it, for the migrations. Connection strings and the run-once migration flag are shared by
    /// the whole process, so every test runs in this one collection.
    /// </summary>
    public class School
    {
        public const int Ano = Program.Ano;
        public const int AnoMigrado = 2000;
        public readonly Dictionary<BdItem, string> Cnn;

        public School()
        {
            Cnn = StandInDatabase.Create(Path.Combine(Path.GetTempPath(), "caracterizacao-tests-" + Guid.NewGuid().ToString("N")));
            Program.Seed();
            var escola = BdItem.Regular;
            StandInDatabase.Insert(BdItem.Saga, "I_IdentAluno", 7, 1004, "Gil Costa", "M", "2009-12-31", null, null, 1, 1, 1, 1, 1, 1, 1);
            StandInDatabase.Insert(BdItem.Saga, "D_NomeAnoEscolar", 15, "11º", "11º ano");
            StandInDatabase.Insert(BdItem.Saga, "D_PercursoEscolarAluno", 2, 11, Ano - 1);
            StandInDatabase.Insert(escola, "M_Turma", 4, Ano, 15);
            StandInDatabase.Insert(escola, "M_Turma", 5, Ano - 1, 14);
            StandInDatabase.Insert(escola, "M_Matricula", 16, 5, 7, 14, 1, null, null, 0, 0, 0, 0, 0);
            StandInDatabase.Insert(escola, "M_Matricula", 17, 4, 7, 15, 1, null, null, 0, 0, 0, 0, 0);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 60, 16, 1, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 61, 16, 2, 1);
            StandInDatabase.Insert(escola, "C_Disciplina", 3, "Português Língua Não Materna");
            StandInDatabase.Insert(escola, "C_MatrizCurricular", 3, 3, 0);
            StandInDatabase.Insert(escola, "M_OfertaCurricular", 3, 3);
            StandInDatabase.Insert(escola, "M_OfertaTurno", 3, 3);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 70, 17, 3, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 2, 60, 3, "8", 0);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 3, 61, 3, "9", 0);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotasSecundario", 1, 2, 2);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotasSecundario", 2, 3, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 41, 4, 2, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 4, 41, 3, "3", 0);
            StandInDatabase.Insert(BdItem.Saga, "_ModelPressistence", "Caraterizacao#" + AnoMigrado, JsonSerializer.SerializeToString(new List<Pergunta>
            {
                new Pergunta { Categoria = "Saúde", Propriadade = "Medicação", Ativo = true },
                new Pergunta { Categoria = "Família", Propriadade = "Irmãos", Ativo = true },
                new Pergunta { Categoria = "Saúde", Propriadade = "Alergias", Ordem = 2, Ativo = true },
            }));

            // The first library call, as in a new installation, on a store that has no table yet.
            new ConfigService(AnoMigrado);
        }
    }

    [CollectionDefinition("School")]
    public class SchoolCollection : ICollectionFixture<School>
    {
    }
}
