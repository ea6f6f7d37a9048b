-- The service's tables on PostgreSQL; applied at every start, so each statement may run again.

create table if not exists Site (
    SiteID integer primary key,
    Name text not null unique
);
insert into Site (SiteID, Name) values (1, 'galrano'), (2, 'zaldalix') on conflict do nothing;

create table if not exists Media (
    MediaId serial primary key,
    Title text,
    FileName text,
    MimeType text,
    URL text,
    AltText text,
    UpdatedDate timestamp
);

create table if not exists ErrorLog (
    ErrorID serial primary key,
    AppName text,
    ErrorDateTime timestamp not null,
    ErrorMsg text,
    ErrorSource text,
    Link text,
    NG_ProfileID integer,
    RefererIP text,
    RefererURL text,
    StackTrace text,
    TargetSite text
);

create table if not exists Events (
    EventID serial primary key,
    EventName text,
    EventShortName text,
    EventType text,
    WebinarType text,
    Location text,
    Description text,
    LongDescription text,
    EventStatus text,
    StartDate timestamp not null,
    StartTime timestamp,
    EndDate timestamp,
    EndTime timestamp,
    Enabled boolean not null default false,
    Featured boolean not null default false,
    HomePage boolean not null default false,
    ThirdPartyURL text,
    FooterImageRefID integer,
    CreatedBy text,
    CreatedDate timestamp not null default now(),
    UpdatedBy text,
    UpdatedDate timestamp not null default now()
);

create table if not exists SiteEventsConfiguration (
    ID serial primary key,
    SiteId integer not null references Site (SiteID),
    EventID integer not null references Events (EventID),
    CreatedID integer not null default 0,
    CreatedDate timestamp not null default now(),
    UpdatedID integer not null default 0,
    UpdatedDate timestamp not null default now()
);

create table if not exists ResourceTags (
    TagID serial primary key,
    TagName text not null
);

create table if not exists EventTags (
    EventID integer not null references Events (EventID),
    TagID integer not null references ResourceTags (TagID),
    primary key (EventID, TagID)
);

create table if not exists Resources (
    ResourceID serial primary key,
    Title text,
    PartNumber text,
    MarketManagerId integer not null default 0,
    URL text,
    Type text,
    Status text,
    SortOrder integer not null default 0,
    Description text,
    CreatedID integer not null default 0,
    CreatedDate timestamp not null default now(),
    UpdatedID integer not null default 0,
    UpdatedDate timestamp not null default now()
);

create table if not exists SiteResources (
    SiteID integer not null references Site (SiteID),
    ResourceID integer not null references Resources (ResourceID)
);

create table if not exists ResourceTagsMapping (
    ResourceID integer not null references Resources (ResourceID),
    TagID integer not null references ResourceTags (TagID),
    primary key (ResourceID, TagID)
);

create table if not exists News (
    NewsID serial primary key,
    SiteID integer not null references Site (SiteID),
    Title text,
    Summary text,
    Body text,
    URL text,
    Date timestamp not null
);

create table if not exists PressRelease (
    PressReleaseID serial primary key,
    SiteID integer not null references Site (SiteID),
    Title text,
    Summary text,
    URL text,
    ReleaseDate timestamp not null,
    MediaId integer references Media (MediaId)
);

create table if not exists Session (
    SessionID serial primary key,
    Year text not null,
    Company text not null,
    Title text,
    Description text,
    Room text,
    SessionDate timestamp not null,
    StartTime timestamp not null,
    EndTime timestamp not null
);

create table if not exists Sponsor (
    SponsorID serial primary key,
    Name text,
    Level text,
    LogoURL text,
    WebsiteURL text
);

create table if not exists LivePolling (
    PollID serial primary key,
    Question text,
    Answers text,
    Active boolean not null default false
);

create table if not exists Attendee (
    AttendeeID serial primary key,
    FirstName text,
    LastName text,
    Email text,
    Company text
);
