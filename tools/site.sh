#!/usr/bin/env bash
# The host site: nginx in front of mono-fastcgi-server4, on 127.0.0.1.
#   bash tools/site.sh start [port]          builds, creates or updates the database "episerver", serves (default port 8080)
#   bash tools/site.sh serve <database> <port>   lays out the web root from the built output and serves it
#   bash tools/site.sh stop [port]
set -euo pipefail
cd "$(dirname "$0")/.."
repo=$(pwd)
cmd="${1:-}"

layout() { # <web root> <database> <broker port>
  local root=$1 bin=stubs/CmsSite/bin/Debug/net48
  rm -rf "$root" && mkdir -p "$root/bin"
  cp "$bin"/*.dll "$root/bin/"
  sed "s/Database=episerver;/Database=$2;/; s|/tmp/episerver-site-8080|$(dirname "$root")|; s/127.0.0.1:8081/127.0.0.1:$3/g" "$bin/CmsSite.dll.config" > "$root/web.config"
  # Each module's markup at the virtual path its code uses.
  mkdir -p "$root/SampleSource" && cp EPiServer.Mail.SampleSource/src/*.as?x "$root/SampleSource/"
  mkdir -p "$root/DalviNex" && cp EPiServer.Mail.Sources.DalviNex/src/Web/*.ascx "$root/DalviNex/"
  # The host's own pages: the edit panel, page template, search pages, mail core and CMS UI pages.
  cp stubs/CmsSite/*.aspx "$root/"
  for folder in Community EPiServerMail UI Util; do cp -r "stubs/CmsSite/$folder" "$root/"; done
  find "$root" -name "*.cs" -delete
  mkdir -p "$root/EPiServerMail/PlugIns" && cp EPiServer.Mail.Core.EP/src/Web/*.ascx "$root/EPiServerMail/PlugIns/"
  cp -r EPiServer.Mail.Core.EP/Images "$root/EPiServerMail/"
  cp EPiServer.Mail.Sources.TalriLio/CommunitySource.config "$root/"
  mkdir -p "$root/lang" && cp */lang/*.xml "$root/lang/"
}

serve() { # <database> <port>
  local db=$1 port=$2 run=/tmp/episerver-site-$2
  stop "$port"
  layout "$run/root" "$db" $((port + 1))
  mkdir -p "$run/nginx" "$run/mail"
  [ -f "$run/broker.crt" ] || openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=127.0.0.1 -days 365 \
    -keyout "$run/broker.key" -out "$run/broker.crt" >/dev/null 2>&1
  cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  include /etc/nginx/mime.types;
  access_log off;
  client_body_temp_path $run/nginx;
  fastcgi_temp_path $run/nginx;
  server {
    listen 127.0.0.1:$port;
    root $run/root;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$((port + 1000));
    }
  }
  # The mail service's restriction script (a stand-in): no restrictions.
  server {
    listen 127.0.0.1:$((port + 1)) ssl;
    ssl_certificate $run/broker.crt;
    ssl_certificate_key $run/broker.key;
    location = /Public/Restrictions {
      default_type application/javascript;
      return 200 "var restrictions = { remainingOrderMails: -1, remainingRecipients: -1 };";
    }
  }
}
CONF
  MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$run/root" /socket=tcp:127.0.0.1:$((port + 1000)) > "$run/fastcgi.log" 2>&1 &
  echo $! > "$run/fastcgi.pid"
  nginx -c "$run/nginx.conf" -p "$run"
  for _ in $(seq 1 60); do
    [ "$(curl -s -o /dev/null -w "%{http_code}" "http://127.0.0.1:$port/")" != 502 ] && { echo "serving http://127.0.0.1:$port/"; return 0; }
    sleep 1
  done
  echo "the site did not start; see $run" >&2; return 1
}

stop() { # <port>
  local run=/tmp/episerver-site-$1
  [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -p "$run" -s stop 2>/dev/null || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  rm -f "$run/nginx.pid" "$run/fastcgi.pid"
}

case "$cmd" in
  start) dotnet build EPiServerMail.sln >/dev/null && bash tools/db.sh && serve episerver "${2:-8080}" ;;
  serve) serve "$2" "$3" ;;
  stop) stop "${2:-8080}" ;;
  *) echo "usage: $0 start [port] | serve <database> <port> | stop [port]" >&2; exit 2 ;;
esac
