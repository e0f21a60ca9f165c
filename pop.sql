create table popusers(id integer primary key autoincrement, email text not null unique);
create table popimages(name text, size integer, comment text, popuser integer references popusers(id));
