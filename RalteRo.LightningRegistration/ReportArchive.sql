-- Report archive (ReportArchive.mdf): the tables of the model in ReportArchive.csdl/.ssdl/.msl.
-- Reporter's LINQ to SQL class writes only Id, CardId, Ampere and PDF, so the other columns
-- that the model holds as not null have defaults, and Timestamp is the time of the insert.
CREATE TABLE [dbo].[Reports] (
    [Id]                    INT            IDENTITY (1, 1) NOT NULL,
    [CardId]                INT            NOT NULL,
    [Timestamp]             DATETIME       NULL CONSTRAINT [DF_Reports_Timestamp] DEFAULT (GETDATE()),
    [Ampere]                FLOAT          NULL,
    [Distance]              FLOAT          NOT NULL CONSTRAINT [DF_Reports_Distance] DEFAULT (0),
    [Installation]          NVARCHAR (MAX) NOT NULL CONSTRAINT [DF_Reports_Installation] DEFAULT (N''),
    [DetectorShape]         INT            NOT NULL CONSTRAINT [DF_Reports_DetectorShape] DEFAULT (0),
    [HighCoComplete]        FLOAT          NULL,
    [LowCoComplete]         FLOAT          NULL,
    [PDF]                   VARBINARY (MAX) NULL,
    [Confidence]            FLOAT          NOT NULL CONSTRAINT [DF_Reports_Confidence] DEFAULT (0),
    [InstallationDate]      DATETIME       NULL,
    [ReplacementDate]       DATETIME       NULL,
    [OperatorId]            NVARCHAR (MAX) NULL,
    [DetectorCrossSection]  FLOAT          NOT NULL CONSTRAINT [DF_Reports_DetectorCrossSection] DEFAULT (0),
    [InstallationPlacement] NVARCHAR (MAX) NULL,
    CONSTRAINT [PK_Reports] PRIMARY KEY CLUSTERED ([Id] ASC)
);
GO

CREATE TABLE [dbo].[TrackData] (
    [Id]            INT             IDENTITY (1, 1) NOT NULL,
    [Track1]        VARBINARY (MAX) NULL,
    [Track2]        VARBINARY (MAX) NULL,
    [Track3]        VARBINARY (MAX) NULL,
    [TrackTypeHiCo] BIT             NULL,
    [ReportsId]     INT             NOT NULL,
    CONSTRAINT [PK_TrackData] PRIMARY KEY CLUSTERED ([Id] ASC),
    CONSTRAINT [FK_TrackData_Reports] FOREIGN KEY ([ReportsId]) REFERENCES [dbo].[Reports] ([Id])
);
GO

CREATE INDEX [IX_FK_TrackData_Reports] ON [dbo].[TrackData] ([ReportsId]);
GO
