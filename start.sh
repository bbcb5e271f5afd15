#!/usr/bin/env bash
# Starts the back end on 127.0.0.1: PostgreSQL with the schema and the sample static rows, the Paximum
# stand-in (port 8091), mono-fastcgi-server4 (port 9000) and nginx (port 8080) serving web/.
set -e
cd "$(dirname "$0")"
root=$PWD
mkdir -p .run web/App_Data/Logs web/StaticData/Temp/HotelMapping
dotnet build -nologo -v q src/BackEnd.csproj -o web/bin
dotnet build -nologo -v q stubs/PaximumStub/PaximumStub.csproj -o stubs/PaximumStub/out

service postgresql start
su postgres -c "psql -q" <<'SQL'
Select 'Create Role backend Login Password ''backend''' Where Not Exists (Select From pg_roles Where rolname = 'backend') \gexec
Select 'Create Database backend Owner backend' Where Not Exists (Select From pg_database Where datname = 'backend') \gexec
SQL
PGPASSWORD=backend PGOPTIONS='-c client_min_messages=warning' psql -q -h 127.0.0.1 -U backend -d backend -f db/schema.sql -f stubs/static_rows.sql

pkill -f PaximumStub.exe || true
pkill -f fastcgi-mono-server4 || true
pkill -f '/.run/nginx.conf' || true
sleep 1
nohup mono stubs/PaximumStub/out/PaximumStub.exe 8091 stubs/PaximumStub/catalogue.json > .run/stub.log 2>&1 &
nohup fastcgi-mono-server4 /applications=/:"$root/web" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
cat > .run/nginx.conf <<CONF
daemon on;
pid $root/.run/nginx.pid;
error_log $root/.run/nginx-error.log;
events {}
http {
    access_log $root/.run/nginx-access.log;
    client_body_temp_path $root/.run/body;
    fastcgi_temp_path $root/.run/fastcgi;
    proxy_temp_path $root/.run/proxy;
    uwsgi_temp_path $root/.run/uwsgi;
    scgi_temp_path $root/.run/scgi;
    server {
        listen 127.0.0.1:8080;
        root $root/web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c "$root/.run/nginx.conf"
for i in $(seq 60); do
    # The handler answers 404 to a request that names no operation; nginx answers 502 until Mono is up.
    [ "$(curl -s -o /dev/null -w '%{http_code}' -X POST "http://127.0.0.1:8080/engine.axd")" = 404 ] && break
    sleep 1
done
echo "The back end answers at http://127.0.0.1:8080/engine.axd?op=Search (POST the XML request)"
