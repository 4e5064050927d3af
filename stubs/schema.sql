-- Stand-in schema of the school databases that the library reads, for SQLite: only the columns
-- that its queries use. The tables before the first "-- database:" line are created in every
-- database file. Each "-- database:" line names groups of BdItems separated by "|"; the items of
-- a group share one file, which also gets the tables that follow that line. The enrolment
-- databases of the regular school link an enrolment to its class; those of the vocational and
-- adult courses link the curricular offering to the class instead.

create table M_Turma (PK_Turma integer primary key, AnoLectivo int, FK_Ano int);
create table M_LinhaMatricula (PK_LinhaMatricula integer primary key, FK_Matricula int, FK_OfertaTurno int,
    FK_SituacaoMatricula int);
create table M_OfertaTurno (PK_OfertaTurno integer primary key, FK_OfertaCurricular int);
create table C_MatrizCurricular (PK_MatrizCurricular integer primary key, FK_Disciplina int,
    FK_GrupoOpcaoDisciplinar int);
create table C_Disciplina (PK_Disciplina integer primary key, NomeExtenso varchar(200));
create table M_AdicaoCurriculoAluno (FK_Matricula int);
create table M_LinhaMatriculaNotas (PK_LinhaMatriculaNota integer primary key, FK_LinhaMatricula int,
    FK_Periodo int, Nota varchar(20), Nota3PPositiva int);
create table M_LinhaMatriculaNotasSecundario (PK_LinhaMatriculaNotasSecundario integer primary key,
    FK_LinhaMatriculaNotas int, FK_Avaliacao int);
create table M_LinhaMatriculaModulo (PK_LinhaMatriculaModulo integer primary key, FK_Matricula int,
    FK_OfertaTurnoModulo int);
create table M_LinhaMatriculaNotasModulo (FK_LinhaMatriculaModulo int, Nota3PPositiva int);
create table M_OfertaTurnoModulo (PK_OfertaTurnoModulo integer primary key, FK_OfertaModular int);
create table M_OfertaModular (PK_OfertaModular integer primary key, FK_MatrizModular int);
create table C_MatrizModular (PK_MatrizModular integer primary key, FK_Modulo int);
create table Cursos_UFCD (PK_Curso_UFCD integer primary key, UFCD varchar(200));

create table I_IdentAluno (Pk_IdentAluno integer primary key, NumeroProcesso int, NOME varchar(200),
    SEXO varchar(1), NASCIMENTO datetime, DataNascimento_Pai datetime, DataNascimento_Mae datetime,
    ID_Nacionalidade int, ID_Nacionalidade_Mae int, ID_Nacionalidade_Pai int,
    ID_SituacaoEmp_Pai int, ID_SituacaoEmp_Mae int, Codigo_Nivel_Pai int, Codigo_Nivel_Mae int);
create table D_PercursoEscolarAluno (FK_Aluno int, FK_AnoEscolar int, AnoLectivo int);
create table D_EncarregadoEducacao (Pk_EncarregadoEducacao integer primary key, DataNascimento datetime,
    Tipo int, FK_Nacionalidade int, FK_SituacaoEmprego int, FK_FormacaoProfissional int);
create table D_NomeAnoEscolar (PK_NomeAnoEscolar integer primary key, NomeAbreviadoParaTurma varchar(20),
    Designacao varchar(100));

create table Nacionalidade_MISI (PK_NacionalidadeMISI integer primary key, Nacionalidade varchar(100));
create table SituacaoMatricula (PK_SituacaoMatricula integer primary key);
create table D_SituacaoMatricula (PK_SituacaoMatricula integer primary key);
create table SituacaoEmprego_MISI (PK_SituacaoEmpregoMISI integer primary key, SituacaoEmp varchar(100));
create table FormacaoAcademica_MISI (Pk_FormacaoAcademicaMISI integer primary key, FormacaoAcademica varchar(100));
create table Parentesco_MISI (ID integer primary key, Parentesco varchar(100));
create table D_ParentescoMISI (ID integer primary key, Parentesco varchar(100));

-- database: Saga inovarDados SIGRESP Ident Candidaturas | LAB_RELATORIOS CRUD Misi
-- The store of an older installation, which Persister copies into _NewModelPersistence.
create table _ModelPressistence (Pk_ModelPressistence varchar(100), Model text);

-- database: Regular INOVAR_ESTADO Secundario
create table M_Matricula (Pk_Matricula integer primary key, FK_Turma int, FK_Aluno int, Fk_Nivel int,
    FK_SituacaoDaMatricula int, Fk_EncarregadoEducacao int, EscalaoAse varchar(20), AlunoComNEE int,
    AlunoPIEF int, AlunoComEnsinoArticulado int, TemComputador int, TemInternet int);
create table M_OfertaCurricular (PK_OfertaCurricular integer primary key, FK_MatrizCurricular int);

-- database: Profissional | ENSINO_REGULAR Recorrente
create table M_Matricula (Pk_Matricula integer primary key, FK_Aluno int, EncarregadoEducacao int,
    EscalaoAse varchar(20), AlunoComNEE int, AlunoRepetente int, TemComputador int, TemInternet int);
create table M_OfertaCurricular (PK_OfertaCurricular integer primary key, FK_Turma int, FK_MatrizCurricular int);
